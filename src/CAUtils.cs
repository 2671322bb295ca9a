using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using CERTCLILib;

namespace EldeTo
{
    /// <summary>
    /// Static helpers that query certificate authority settings through the CertCli COM client.
    /// </summary>
    public class CAUtils
    {
        const int CC_DEFAULTCONFIG = 0;
        const int CC_UIPICKCONFIG = 1;

        public static string GetDefaultCAConfig()
        {
		
	    // The COM object is created from its CLSID and cast to the interop type CCertConfig, so
	    // the GUID must stay paired with that cast.
	    var pConfig = (CCertConfig)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("372FCE38-4324-11D0-8810-00A0C903B83C")));
            
            // CC_DEFAULTCONFIG asks for the default configuration without showing a picker;
            // CC_UIPICKCONFIG would show one instead.
            return pConfig.GetConfig(CC_DEFAULTCONFIG);
        }

        public enum ENUM_CATYPES
        {
            ENUM_ENTERPRISE_ROOTCA = 0,	// 0x0		// This is an enterprise root CA
	        ENUM_ENTERPRISE_SUBCA = 1,	// 0x1		// This is an enterprise subordinate CA
	        ENUM_UNUSED2 = 2,	// 0x2		// Unused (used to be NT5-based enterprise root CA) (deprecated)
	        ENUM_STANDALONE_ROOTCA = 3,	// 0x3		// This is a standalone root CA
	        ENUM_STANDALONE_SUBCA = 4,	// 0x4		// This is a standalone subordinate CA
	        ENUM_UNKNOWN_CA = 5	// 0x5		// This CA has not been configured
        }

        const int ProptypeLong = 1;
        const int ProptypeDate = 2;	// Allowed only as input.
        const int ProptypeBinary = 3;
        const int ProptypeString = 4;
        const int CrPropTemplates = 0x1d; // 29
        const int CrPropCatype = 10;

        // Determine the type of a CA at a given CA_Config string
        // CAConfig needs a complete CA path, i.e. Server\Catype
        public static ENUM_CATYPES GetCAType(string CAConfig)
        {
            var pConfig = (CCertRequest)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("98AFF3F0-5524-11D0-8812-00A0C903B83C")));

            // The property is asked for as a long, and the result becomes the return value typed
            // as ENUM_CATYPES.
            return (ENUM_CATYPES)pConfig.GetCAProperty(CAConfig, CrPropCatype ,0, ProptypeLong, 0);        
        }

        // Get available templates for a given CA_Config string
        // CAConfig needs a complete CA path, i.e. Server\Catype
        public static List<string> GetAvailableTemplates(string CAConfig)
        {
            var result = new List<string>();
            var pConfig = (CCertRequest)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("98AFF3F0-5524-11D0-8812-00A0C903B83C")));
            // The templates property comes back as one string, with one entry per line.
            string templateList = pConfig.GetCAProperty(CAConfig, CrPropTemplates, 0, ProptypeString, 0).ToString();
            var regEx = new Regex(@"([A-Za-z]+)");

            // Only "\n" is a separator, so a "\r" before it stays in the entry. The last entry is
            // empty when the string ends with a newline.
            var templates = Regex.Split(templateList,@"\n");

            foreach (var template in templates)
            {
                var match = regEx.Match(template);
                // Entries with no ASCII letter, such as that trailing empty one, are skipped.
                // "A\n7\n" gives ["A"]. The whole line is kept, not just the matched letters.
                if (!match.Success) continue;
                result.Add(template);
            }

            return result;
        }
    }
}

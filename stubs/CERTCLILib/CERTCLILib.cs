// Stand-in for the CertCli COM interop of Windows Certificate Services (CERTCLILib).
// It declares only the members that CAUtils calls, so the library builds off Windows.
// No class implements them: CAUtils creates these objects by CLSID through Windows COM,
// which Linux lacks, so on Linux CAUtils stops at its activation lines.

namespace CERTCLILib
{
    public interface CCertConfig
    {
        string GetConfig(int Flags);
    }

    public interface CCertRequest
    {
        object GetCAProperty(string strConfig, int PropId, int PropIndex, int PropType, int Flags);
    }
}

// Stand-in for VBA's type library: the variant type an ICIO plug-in reports for a port.
namespace VBA
{
    public enum VbVarType
    {
        vbBoolean = 11
    }
}

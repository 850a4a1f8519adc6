// Stand-in for the console's ICIO type library: the interface an I/O plug-in implements so that the
// console can connect to a device and read and set its ports.
namespace ICIO
{
    public enum IOPortDirection
    {
        IODirectionInput,
        IODirectionInputOutput
    }

    public interface _IODevice
    {
        void Connect(string deviceString);
        void Disconnect();
        int Ports { get; }
        IOPortDirection get_PortDirection(int index);
        string get_PortName(int index);
        VBA.VbVarType get_PortType(int index);
        object get_PortValue(int index);
        void set_PortValue(int index, object value);
    }

    public interface IODevice : _IODevice
    {
    }
}

/*
 * Contract for a settable IP address string and integer port.
 */
namespace PumpControl.Comm;

public interface IEthernetPortSettings
{
    string IP { get; set; }

    int Port { get; set; }
}

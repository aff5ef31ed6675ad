// Stands in for System.IO.Ports.SerialPort.GetPortNames as Windows answers it: the ports named in HKLM\HARDWARE\DEVICEMAP\SERIALCOMM (Mono on Linux lists /dev/tty* instead).
using System.Linq;
using Microsoft.Win32;

namespace System.IO.Ports
{
	public class SerialPort
	{
		public static string[] GetPortNames()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
				return key == null ? new string[0] : key.GetValueNames().Select(name => key.GetValue(name).ToString()).ToArray();
		}
	}
}

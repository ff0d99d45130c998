/*
 * Pairs one Student with the ConnectedDevice assigned to them.
 */
using Obletro.DeviceCommunication.Data;

namespace Obletro.StudentDeviceManagement
{
	public class StudentAndDevice
	{
		public Student Student { get; set; }

		public ConnectedDevice ConnectedDevice { get; set; }
	}
}

/*
 * Plain student record of a display name and a numeric id.
 */
namespace Obletro.StudentDeviceManagement
{
	public class Student
	{
		public string Name { get; set; }

		public long Id { get; set; }
	}
}

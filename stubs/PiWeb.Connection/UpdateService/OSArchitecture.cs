// Stand-in for the connection library's update service: the processor architecture of the operating system.
namespace UpdateService
{
	public enum OSArchitecture
	{
		X86,
		X64
	}
}

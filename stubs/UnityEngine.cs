// Stand-in for Unity, the host that loads googleplay.cs: only the two members that the code calls.
// Unity itself is not rebuilt here.
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			// Writes to standard output, unlike Unity, which logs to its Console window.
			System.Console.WriteLine(message);
		}
	}
	public static class Application
	{
		//Unity's Assets folder, the folder that holds AppStore/; the host sets it
		public static string dataPath;
	}
}

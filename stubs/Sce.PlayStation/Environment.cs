// Stands in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Environment): the event pump and the
// common dialogs' answers.
namespace Sce.PlayStation.Core.Environment
{
	public static class SystemEvents
	{
		/// <summary>
		/// Counts event checks; the gamepad reads its next line once after each.
		/// </summary>
		internal static int Checks;

		public static void CheckEvents() { Checks++; }
	}

	public enum CommonDialogResult { OK, Canceled, Aborted, Error }
	public enum CommonDialogState { None, Running, Finished }
}

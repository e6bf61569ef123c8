using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	public static class Win32Wrapper
	{
		public static void ForceSetForegroundWindow(Form form)
		{
			form.Activate();
		}
	}

	/// <summary>
	/// A window that records the screen.
	/// </summary>
	public interface IScreenRecorder
	{
	}

	/// <summary>
	/// What shows help: the manual, or one of its topics.
	/// </summary>
	public interface IHelpViewer
	{
		/// <summary>Shows the topic with this context id; null shows the manual's start.</summary>
		void ShowTopic(string topic);
	}
}

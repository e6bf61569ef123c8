using System;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.ScreenRecorderUserInterfaceKit;

namespace ScreenRecorderExample
{
	/// <summary>
	/// A main window whose button opens the screen recorder's toolbar beside it.
	/// </summary>
	public class MainWindow : Editor
	{
		public MainWindow()
		{
			Text = "Screen Recorder Example";
			ClientSize = new Size(480, 320);
			Button record = new Button();
			record.Text = "Record this window...";
			record.SetBounds(12, 12, 200, 30);
			record.Click += delegate { new ScreenRecorderForm().Start(this); };
			Controls.Add(record);
		}

		[STAThread]
		static void Main()
		{
			System.Windows.Forms.Application.Run(new MainWindow());
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives windows as a user would: acts on dialogs once they show, answers message boxes, and reads
/// what the desktop stand-ins were handed.
/// </summary>
internal static class Ui
{
	public static readonly string Root = FindRoot();
	public static readonly string DesktopLog = Path.Combine(Path.GetTempPath(), "desktop-" + Guid.NewGuid().ToString("N") + ".log");

	static Ui()
	{
		Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "desktop") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
		Environment.SetEnvironmentVariable("DESKTOP_STUB_LOG", DesktopLog);
	}

	private static string FindRoot()
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "BackEnd.sln")))
			dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
		return dir;
	}

	public static string TempFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// Once a window matching the test shows and takes input (no message box over it), acts on it
	/// from the message loop, inside whatever modal loop runs.
	/// </summary>
	public static void WhenShown(Func<Form, bool> match, Action<Form> act)
	{
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Enabled && match(f));
			if (form == null)
				return;
			timer.Dispose();
			form.BeginInvoke((MethodInvoker)delegate { act(form); });
		};
		timer.Start();
	}

	public static void WhenShown<T>(Action<T> act) where T : Form
	{
		WhenShown(f => f is T, f => act((T)f));
	}

	/// <summary>
	/// Runs the action, closing each message box it shows; returns their texts.
	/// </summary>
	public static List<string> Messages(Action action)
	{
		List<string> texts = new List<string>();
		HashSet<Form> seen = new HashSet<Form>();
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
			{
				if (f.GetType().Name != "MessageBoxForm")
					continue;
				if (seen.Add(f))
					texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
				f.Close();
			}
		};
		timer.Start();
		try
		{
			action();
		}
		finally
		{
			timer.Dispose();
		}
		return texts;
	}

	/// <summary>
	/// Waits until the desktop stand-ins have logged the text; returns the log.
	/// </summary>
	public static string WaitForLog(string text)
	{
		string log = "";
		for (int i = 0; i < 100 && !log.Contains(text); i++)
		{
			Thread.Sleep(100);
			log = File.Exists(DesktopLog) ? File.ReadAllText(DesktopLog) : "";
		}
		Assert.Contains(text, log);
		return log;
	}

	public static Control Find(Control parent, string text)
	{
		return parent.Controls.Cast<Control>().First(c => c.Text == text);
	}

	public static ToolStripItem Find(ToolStrip strip, string text)
	{
		return strip.Items.Cast<ToolStripItem>().First(i => i.Text.Replace("&", "") == text);
	}
}

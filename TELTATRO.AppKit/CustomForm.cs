using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// The form every window of the kits derives from.
	/// </summary>
	public class CustomForm : Form
	{
	}
}

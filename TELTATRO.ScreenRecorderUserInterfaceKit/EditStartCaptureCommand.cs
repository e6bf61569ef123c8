/*
 * Defines the toolbar command that starts capture, with its menu title and tooltip from
 * LocalizedStrings ids 3 and 4. The form's update pass later replaces the caption with start or
 * stop text.
 */
#region Using directives
using System.Windows.Forms;
using TELTATRO.AppKit;
#endregion

namespace TELTATRO.ScreenRecorderUserInterfaceKit
{
	[FileCommandGroup]
	public class EditStartCaptureCommand : Command
	{
        public override string MenuTitle
        {
            get { return LocalizedStrings.Get(3, "Start capturing video"); }
        }
        public override string ToolTipText
        {
            get { return LocalizedStrings.Get(4, "Click to start capturing video"); }
        }
    }
}

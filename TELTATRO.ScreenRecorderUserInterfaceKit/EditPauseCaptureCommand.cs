/*
 * Defines the toolbar command that pauses capture, with its menu title and tooltip looked up
 * through LocalizedStrings ids 1 and 2 and English fallback text.
 */
#region Using directives
using System.Windows.Forms;
using TELTATRO.AppKit;
#endregion

namespace TELTATRO.ScreenRecorderUserInterfaceKit
{
	[FileCommandGroup]
	public class EditPauseCaptureCommand : Command
	{
        public override string MenuTitle
        {
            get { return LocalizedStrings.Get(1, "Pause"); }
        }
        public override string ToolTipText
        {
            get { return LocalizedStrings.Get(2, "Click to pause capturing video"); }
        }
    }
}

/*
 * Shows a fixed-size modal box with an image, three lines of text and an OK button that both Enter
 * and Escape press. The image is loaded from the shared application's AboutImageFile Url when
 * there is one, and the dialog disposes it along with itself. The window title and button text
 * come later, from InitLocalizedStrings, which Dialog calls on first load.
 */
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// The application's about image, title, version and release status.
	/// </summary>
	public class AboutDialog : Dialog
	{
		private readonly PictureBox mImage = new PictureBox();
		private readonly Label mText = new Label();
		private readonly Button mOK = new Button();

		public AboutDialog()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(400, 300);
			mImage.SetBounds(12, 12, 376, 180);
			mImage.SizeMode = PictureBoxSizeMode.Zoom;
			mText.SetBounds(12, 200, 376, 56);
			mOK.SetBounds(313, 265, 75, 23);
			mOK.DialogResult = DialogResult.OK;
			Controls.Add(mImage);
			Controls.Add(mText);
			Controls.Add(mOK);
			AcceptButton = mOK;
			CancelButton = mOK;

			Application app = Application.Shared;
			if (app != null && app.AboutImageFile != null)
				mImage.Image = Image.FromFile(new Url(app.AboutImageFile).ToFileSystemPath());
			// The lines are the title, then the localized "Version" word followed by the version
			// number, then the release status. The status line is blank when no shared application
			// exists.
			mText.Text = string.Format("{0}\n{1} {2}\n{3}", GlobalVariables.ProgramTitle, SharedStrings.Get(45, "Version"), GlobalVariables.ProgramVersion, (app == null) ? "" : app.ReleaseStatus.ToString());
		}

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();
			mOK.Text = SharedStrings.DialogOK;
			Text = SharedStrings.Get(46, "About ") + GlobalVariables.ProgramTitle;
		}

		protected override void Dispose(bool disposing)
		{
			// The image was loaded by this dialog's constructor, so the dialog releases it here.
			if (disposing && mImage.Image != null)
				mImage.Image.Dispose();
			base.Dispose(disposing);
		}
	}
}

/*
 * Shows a dialog offering actions on one recorded video file held in Url: save a copy, email it,
 * send it with a prepared subject and body to one of two fixed addresses, or open it.
 * OnControlClicked dispatches each button click. Email goes through the editor returned by
 * FindCallerEditor, while viewing and copying go through UA. InitLocalizedStrings replaces the
 * designer text, and a successful save rewrites the path label at the bottom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.ScreenRecorderKit;

//------------------------------------------------------------------------------------------------------

namespace TELTATRO.ScreenRecorderUserInterfaceKit {
/// <summary>
/// Acts on the recorded file given in Url.
/// </summary>
public class ResultDialog : Dialog {

		private System.ComponentModel.IContainer components;
		private Button mCancel;
		private Label label1;
		private Button mSave;
		private Button mEmail;
		private Button mView;
		private Label mUrlField;
		private Button mDocTeam;
		private Button mTechSupport;
		private Label label2;

		/// <summary>
		/// The container is disposed only on an explicit Dispose, not from a finalizer.
		/// InitializeComponent never creates components, so the null check skips it here.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Controls sit at fixed pixel positions. Close and the path label are anchored to the
		/// bottom so they follow resizing. Setting CancelButton lets Escape close the dialog with
		/// DialogResult.Cancel.
		/// </summary>
		private void InitializeComponent() {
			this.mCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.mSave = new System.Windows.Forms.Button();
			this.mEmail = new System.Windows.Forms.Button();
			this.mView = new System.Windows.Forms.Button();
			this.mUrlField = new System.Windows.Forms.Label();
			this.mDocTeam = new System.Windows.Forms.Button();
			this.mTechSupport = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();

			//
			// mCancel
			//
			this.mCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancel.Location = new System.Drawing.Point(364, 275);
			this.mCancel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
			this.mCancel.Name = "mCancel";
			this.mCancel.Size = new System.Drawing.Size(79, 23);
			this.mCancel.TabIndex = 9;
			this.mCancel.Text = "Close";

			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(241, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "What do you want to do with the recorded video?";

			//
			// mSave
			//
			this.mSave.Location = new System.Drawing.Point(16, 71);
			this.mSave.Name = "mSave";
			this.mSave.Size = new System.Drawing.Size(239, 23);
			this.mSave.TabIndex = 12;
			this.mSave.Text = "Save to disk...";
			this.mSave.UseVisualStyleBackColor = true;

			//
			// mEmail
			//
			this.mEmail.Location = new System.Drawing.Point(16, 100);
			this.mEmail.Name = "mEmail";
			this.mEmail.Size = new System.Drawing.Size(239, 23);
			this.mEmail.TabIndex = 13;
			this.mEmail.Text = "Email";
			this.mEmail.UseVisualStyleBackColor = true;

			//
			// mView
			//
			this.mView.Location = new System.Drawing.Point(16, 187);
			this.mView.Name = "mView";
			this.mView.Size = new System.Drawing.Size(239, 23);
			this.mView.TabIndex = 14;
			this.mView.Text = "View";
			this.mView.UseVisualStyleBackColor = true;

			//
			// mUrlField
			//
			this.mUrlField.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.mUrlField.ForeColor = System.Drawing.Color.Gray;
			this.mUrlField.Location = new System.Drawing.Point(13, 275);
			this.mUrlField.Name = "mUrlField";
			this.mUrlField.Size = new System.Drawing.Size(340, 23);
			this.mUrlField.TabIndex = 15;
			this.mUrlField.Text = "[file]";

			//
			// mDocTeam
			//
			this.mDocTeam.Location = new System.Drawing.Point(16, 158);
			this.mDocTeam.Name = "mDocTeam";
			this.mDocTeam.Size = new System.Drawing.Size(239, 23);
			this.mDocTeam.TabIndex = 20;
			this.mDocTeam.Text = "Email TorbeTra\'s Documentation Team";
			this.mDocTeam.UseVisualStyleBackColor = true;

			//
			// mTechSupport
			//
			this.mTechSupport.Location = new System.Drawing.Point(16, 129);
			this.mTechSupport.Name = "mTechSupport";
			this.mTechSupport.Size = new System.Drawing.Size(239, 23);
			this.mTechSupport.TabIndex = 19;
			this.mTechSupport.Text = "Email TorbeTra\'s Tech Support";
			this.mTechSupport.UseVisualStyleBackColor = true;

			//
			// label2
			//
			this.label2.Location = new System.Drawing.Point(261, 100);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(143, 55);
			this.label2.TabIndex = 21;
			this.label2.Text = "The application will minimize when the file is sent to your email client";

			//
			// ResultDialog
			//
			this.CancelButton = this.mCancel;
			this.ClientSize = new System.Drawing.Size(455, 308);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.mDocTeam);
			this.Controls.Add(this.mTechSupport);
			this.Controls.Add(this.mUrlField);
			this.Controls.Add(this.mView);
			this.Controls.Add(this.mEmail);
			this.Controls.Add(this.mSave);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mCancel);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(359, 100);
			this.Name = "ResultDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Captured Video";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

#region VARIABLES -------------------------------------------------------------

		private IUrl			mUrl;

#region PROPERTIES

		public IUrl Url {
			get { return mUrl; }
			set { mUrl = value; }
		}

#endregion

#endregion

//==================================================================== METHODS



public ResultDialog() {
	InitializeComponent();
}


/// <summary>
/// Replaces the designer text. Each fallback matches the designer default.
/// </summary>
public override void InitLocalizedStrings() {
	base.InitLocalizedStrings();
	mCancel.Text	= LocalizedStrings.Get(13, "Close");
	label1.Text		= LocalizedStrings.Get(14, "What do you want to do with the recorded video?");
	mSave.Text		= LocalizedStrings.Get(15, "Save to disk...");
	mEmail.Text		= LocalizedStrings.Get(16, "Email");
	mView.Text		= LocalizedStrings.Get(17, "View");
	mUrlField.Text	= LocalizedStrings.Get(18, "[file]");
	mDocTeam.Text	= LocalizedStrings.Get(19, "Email TorbeTra's Documentation Team");
	mTechSupport.Text = LocalizedStrings.Get(20, "Email TorbeTra's Tech Support");
	label2.Text		= LocalizedStrings.Get(21, "The application will minimize when the file is sent to your email client");
	Text			= LocalizedStrings.Get(22, "Captured Video");
}

/// <summary>
/// Subject and body are built on every click, even for buttons that send no email. Returning true
/// marks the click as handled here. Any other control goes to the base class.
/// </summary>
protected override bool OnControlClicked(Control c) {
	string subj = LocalizedStrings.Get(8, "Captured Video");
	StringBuilder body = new StringBuilder();
	// The values fill {0} in each localized format, and each format ends with its own newline. For
	// example, title "Recorder" and version "1.2" give "Application = Recorder\nVersion = 1.2\n".
	body.AppendFormat(LocalizedStrings.Get(9, "Application = {0}\n"), GlobalVariables.ProgramTitle);
	body.AppendFormat(LocalizedStrings.Get(10, "Version = {0}\n"), GlobalVariables.ProgramVersion);
	string text = body.ToString();
	
	if (c == mEmail) {
		// Plain Email passes no subject or body, unlike the two fixed-address buttons.
		FindCallerEditor().EmailFile(mUrl);
		return true;
	}
	else if (c == mTechSupport) {
		FindCallerEditor().EmailFileTo(@"techsupport@vendor.example", mUrl, subj, text);
		return true;
	}
	else if (c == mDocTeam) {
		FindCallerEditor().EmailFileTo(@"docteam@vendor.example", mUrl, subj, text);
		return true;
	}
	else if (c == mView) {
		UA.TrySendFile("default", mUrl);
		return true;
	}
	else if (c == mSave) {
		using (SaveFileDialog sfd = new SaveFileDialog()) {
			// Url must be set before Save is clicked, because its Extension is read here.
			AddFilterExtension(sfd, LocalizedStrings.Get(11, "Captured File"), mUrl.Extension);
			// This key must match the one given to StoreNamedFileDialog below, or the remembered
			// state is never read back.
			RestoreNamedFileDialog(sfd, "CapturedFile");
			DialogResult rc = sfd.ShowDialog(this);
			// Stored before the cancel check, so the dialog's remembered state is kept even when
			// the user cancels.
			StoreNamedFileDialog(sfd, "CapturedFile");
			// On cancel nothing is copied and the path label keeps its old text.
			if (rc == DialogResult.Cancel)
				return true;
			// mUrl still names the recorded file after copying, so later actions keep using it
			// rather than the saved copy.
			UA.TryCopyFile(mUrl, new Url(sfd.FileName));
			mUrlField.Text = LocalizedStrings.Get(12, "Saved to: ") + sfd.FileName;
		}
		return true;
	}
	return base.OnControlClicked(c);
}

protected override void OnDialogInit(EventArgs e) {
	base.OnDialogInit(e);
}

protected override void OnDialogVisible(EventArgs e) {
	base.OnDialogVisible(e);
}

protected override void OnUpdateUI(Control c) {
	base.OnUpdateUI(c);
}



} // end of class
} // end of namespace

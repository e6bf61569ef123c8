using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A dialog whose controls report to overridable handlers: clicks, text changes, selection
	/// changes and the end of editing, each followed by OnUpdateUI. The OK button validates and
	/// accepts the input before the dialog closes.
	/// </summary>
	public class Dialog : CustomForm
	{
		private bool mLocalized;
		private bool mInitialized;
		private IWin32Window mRunOwner;

		public Dialog()
		{
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
		}

		/// <summary>
		/// The help topic that F1 shows.
		/// </summary>
		public string HelpSystemCSHID { get; set; }

		public virtual void InitLocalizedStrings()
		{
		}

		public void AssureLocalizedStrings()
		{
			if (mLocalized)
				return;
			mLocalized = true;
			InitLocalizedStrings();
		}

		/// <summary>
		/// Shows the dialog modally and returns how it was closed.
		/// </summary>
		public DialogResult Run(IWin32Window owner)
		{
			mRunOwner = owner;
			return (owner == null) ? ShowDialog() : ShowDialog(owner);
		}

		/// <summary>
		/// The editor the dialog was opened from, else the most recently active one.
		/// </summary>
		public Editor FindCallerEditor()
		{
			Control c = (mRunOwner as Control) ?? Owner;
			for (Form f = (c == null) ? null : c.FindForm(); f != null; f = f.Owner ?? f.MdiParent)
			{
				if (f is Editor)
					return (Editor)f;
			}
			return Editor.LastActive;
		}

		protected virtual void OnDialogInit(EventArgs e)
		{
		}

		protected virtual void OnDialogVisible(EventArgs e)
		{
		}

		/// <summary>
		/// True when the click was handled.
		/// </summary>
		protected virtual bool OnControlClicked(Control c)
		{
			return false;
		}

		protected virtual void OnTextChanged(Control c)
		{
		}

		protected virtual void OnSelectedIndexChanged(Control c)
		{
		}

		protected virtual void OnTextEditingEnded(Control c)
		{
		}

		protected virtual void OnUpdateUI(Control c)
		{
		}

		protected virtual void OnValidateInput(CancelEventArgs e)
		{
		}

		protected virtual void OnAcceptInput(EventArgs e)
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (mInitialized)
				return;
			mInitialized = true;
			AssureLocalizedStrings();
			OnDialogInit(e);
			HookControls(Controls);
			OnUpdateUI(null);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			OnDialogVisible(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				CancelEventArgs validate = new CancelEventArgs();
				OnValidateInput(validate);
				if (validate.Cancel)
				{
					e.Cancel = true;
					DialogResult = DialogResult.None;
				}
				else
				{
					OnAcceptInput(EventArgs.Empty);
				}
			}
			base.OnFormClosing(e);
		}

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			Editor editor = FindCallerEditor();
			if (HelpSystemCSHID != null && editor != null && editor.HelpViewer != null)
			{
				editor.HelpViewer.ShowTopic(HelpSystemCSHID);
				hevent.Handled = true;
			}
			base.OnHelpRequested(hevent);
		}

		private void HookControls(Control.ControlCollection controls)
		{
			foreach (Control c in controls)
			{
				Control control = c;
				if (control is ButtonBase)
				{
					control.Click += delegate
					{
						OnControlClicked(control);
						OnUpdateUI(control);
					};
				}
				if (control is TextBoxBase || control is ComboBox)
				{
					control.TextChanged += delegate
					{
						OnTextChanged(control);
						OnUpdateUI(control);
					};
					control.Leave += delegate
					{
						OnTextEditingEnded(control);
						OnUpdateUI(control);
					};
				}
				EventHandler selectionChanged = delegate
				{
					OnSelectedIndexChanged(control);
					OnUpdateUI(control);
				};
				if (control is ComboBox)
					((ComboBox)control).SelectedIndexChanged += selectionChanged;
				if (control is ListBox)
					((ListBox)control).SelectedIndexChanged += selectionChanged;
				HookControls(control.Controls);
			}
		}

		#region Lists

		private class ListItem
		{
			public ListItem(object value, string text)
			{
				Value = value;
				Text = text;
			}

			public readonly object Value;
			public readonly string Text;

			public override string ToString()
			{
				return Text;
			}
		}

		public void AddList(ComboBox combo, object value, string text)
		{
			combo.Items.Add(new ListItem(value, text));
		}

		public void AddList(ComboBox combo, string text)
		{
			AddList(combo, text, text);
		}

		public void ClearList(ComboBox combo)
		{
			combo.Items.Clear();
		}

		/// <summary>
		/// A combo's value: that of the selected item added with AddList, else its typed text.
		/// </summary>
		public object GetControl(Control control)
		{
			ComboBox combo = control as ComboBox;
			if (combo != null && combo.SelectedItem is ListItem)
				return ((ListItem)combo.SelectedItem).Value;
			return control.Text;
		}

		#endregion

		#region File dialogs

		/// <summary>
		/// Adds "title (*.ext)|*.ext" to the dialog's filter.
		/// </summary>
		public void AddFilterExtension(FileDialog fileDialog, string title, string ext)
		{
			string filter = String.Format("{0} (*.{1})|*.{1}", title, ext);
			fileDialog.Filter = String.IsNullOrEmpty(fileDialog.Filter) ? filter : fileDialog.Filter + "|" + filter;
		}

		/// <summary>
		/// Opens the dialog in the folder, with the file name, that StoreNamedFileDialog remembered
		/// under this name.
		/// </summary>
		public void RestoreNamedFileDialog(FileDialog fileDialog, string name)
		{
			string folder = Registry.SharedMadCap.GetString("FileDialogs/" + name + "/Folder", null);
			if (folder != null)
				fileDialog.InitialDirectory = folder;
			fileDialog.FileName = Registry.SharedMadCap.GetString("FileDialogs/" + name + "/FileName", "");
		}

		public void StoreNamedFileDialog(FileDialog fileDialog, string name)
		{
			if (String.IsNullOrEmpty(fileDialog.FileName))
				return;
			// A bare name, as RestoreNamedFileDialog gave it and a cancel left it, keeps the folder.
			string folder = Path.GetDirectoryName(fileDialog.FileName);
			if (folder.Length > 0)
				Registry.SharedMadCap.Set("FileDialogs/" + name + "/Folder", folder);
			Registry.SharedMadCap.Set("FileDialogs/" + name + "/FileName", Path.GetFileName(fileDialog.FileName));
		}

		#endregion
	}
}

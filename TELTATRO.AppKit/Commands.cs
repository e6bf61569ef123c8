using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// Something that handles commands, and knows who comes next when it doesn't.
	/// </summary>
	public interface IResponder
	{
		bool OnCommand(CommandContext cc);
		IResponder GetFirstResponder();
		IResponder GetNextResponder();
		void SelectPrimary();
		void UpdateUI();
	}

	/// <summary>
	/// One command on its way through the responders: a click, or an update of its item when
	/// InUpdate is set.
	/// </summary>
	public class CommandContext
	{
		public CommandContext(Command command)
		{
			Command = command;
			Enabled = true;
		}

		public Command Command { get; private set; }
		public bool InUpdate { get; set; }
		public bool Enabled { get; set; }
		public bool Checked { get; set; }
		/// <summary>A new text for the command's item, or null to keep it.</summary>
		public string Caption { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class FileCommandGroupAttribute : Attribute
	{
	}

	public class Command
	{
		public virtual string MenuTitle
		{
			get { return GetType().Name; }
		}

		public virtual string ToolTipText
		{
			get { return MenuTitle; }
		}

		/// <summary>
		/// Adds an item for this command: a menu item in a drop-down, a button elsewhere. Its click
		/// goes to the responder.
		/// </summary>
		public ToolStripItem AddTo(IResponder responder, ToolStrip toolStrip)
		{
			ToolStripItem item = (toolStrip is ToolStripDropDown) ? (ToolStripItem)new ToolStripMenuItem(MenuTitle) : new ToolStripButton(MenuTitle);
			item.ToolTipText = ToolTipText;
			Binding binding = new Binding(this, responder);
			item.Tag = binding;
			item.Click += delegate
			{
				CommandContext cc = new CommandContext(this);
				cc.Checked = binding.Checked;
				cc.Enabled = binding.Enabled;
				CommandRouter.Route(responder, cc);
				responder.UpdateUI();
			};
			toolStrip.Items.Add(item);
			return item;
		}

		/// <summary>
		/// Asks the responders about each command item and applies Enabled, Checked and Caption.
		/// </summary>
		public static void UpdateItems(ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items)
			{
				Binding binding = item.Tag as Binding;
				if (binding == null)
					continue;
				CommandContext cc = new CommandContext(binding.Command);
				cc.InUpdate = true;
				binding.Enabled = CommandRouter.Route(binding.Responder, cc) && cc.Enabled;
				binding.Checked = cc.Checked;
				item.Enabled = binding.Enabled;
				if (item is ToolStripButton)
					((ToolStripButton)item).Checked = cc.Checked;
				else if (item is ToolStripMenuItem)
					((ToolStripMenuItem)item).Checked = cc.Checked;
				if (cc.Caption != null)
					item.Text = cc.Caption;
			}
		}

		private class Binding
		{
			public Binding(Command command, IResponder responder)
			{
				Command = command;
				Responder = responder;
				Enabled = true;
			}

			public readonly Command Command;
			public readonly IResponder Responder;
			public bool Enabled;
			public bool Checked;
		}
	}

	[FileCommandGroup]
	public class FileDialogCancelCommand : Command
	{
		public override string MenuTitle
		{
			get { return SharedStrings.DialogCancel; }
		}
	}

	public static class CommandRouter
	{
		/// <summary>
		/// The control or nearest parent that is a responder.
		/// </summary>
		public static IResponder FindResponder(Control control)
		{
			for (Control c = control; c != null; c = c.Parent)
			{
				if (c is IResponder)
					return (IResponder)c;
			}
			return null;
		}

		/// <summary>
		/// The responder around the focused control of the control's window.
		/// </summary>
		public static IResponder GetCurrentResponder(Control control)
		{
			Control focused = control;
			ContainerControl container = (control as ContainerControl) ?? control.FindForm();
			while (container != null && container.ActiveControl != null)
			{
				focused = container.ActiveControl;
				container = focused as ContainerControl;
			}
			return FindResponder(focused) ?? FindResponder(control);
		}

		/// <summary>
		/// Offers the command to the first responder, then to each next one, until one handles it.
		/// </summary>
		public static bool Route(IResponder responder, CommandContext cc)
		{
			List<IResponder> asked = new List<IResponder>();
			for (IResponder r = responder.GetFirstResponder() ?? responder; r != null && !asked.Contains(r); r = r.GetNextResponder())
			{
				if (r.OnCommand(cc))
					return true;
				asked.Add(r);
			}
			return !asked.Contains(responder) && responder.OnCommand(cc);
		}
	}

	public class CustomToolStrip : ToolStrip
	{
		public void UpdateUI()
		{
			if (!IsDisposed)
				Command.UpdateItems(Items);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible)
				UpdateUI();
		}
	}

	public class CustomToolStripProfessionalRenderer : ToolStripProfessionalRenderer
	{
		public bool EnableRoundBorder
		{
			get { return RoundedEdges; }
			set { RoundedEdges = value; }
		}

		public bool EnableRenderToolStripBorder { get; set; }

		public bool EnableRenderToolStripBackground { get; set; }

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			if (EnableRenderToolStripBorder)
				base.OnRenderToolStripBorder(e);
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			if (EnableRenderToolStripBackground)
				base.OnRenderToolStripBackground(e);
		}
	}
}

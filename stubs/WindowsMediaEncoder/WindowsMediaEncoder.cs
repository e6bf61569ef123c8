// Stand-in for Windows Media Encoder, which these machines lack: an encoder and a profile held
// in unmanaged memory and reached through pointers. While running, the encoder grabs its screen
// area at the profile's frame rate; on stop it writes the grabbed frames into the output file:
// "WMES", then frame rate, width, height, codec FourCC and frame count as Int32, then each frame
// as an Int32 length followed by PNG bytes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// The encoding settings.
/// </summary>
public unsafe struct IWMEncProfile2
{
	public int VideoFourCC;
	public int VideoBitRate;
	public int VideoBufferSize;
	public int VideoFramesPerSecond;
	public int VideoImageSharpness;

	public static IWMEncProfile2* Create()
	{
		IWMEncProfile2* profile = (IWMEncProfile2*)Marshal.AllocHGlobal(sizeof(IWMEncProfile2));
		*profile = new IWMEncProfile2();
		return profile;
	}

	public static void Release(IWMEncProfile2* profile)
	{
		Marshal.FreeHGlobal((IntPtr)profile);
	}
}

/// <summary>
/// The encoder. RunState uses the encoder's run-state numbers.
/// </summary>
public unsafe struct IWMEncoder2
{
	public const int Starting = 1, Running = 2, Paused = 3, Stopped = 5;

	public int RunState;
	private IntPtr mSession;

	public static IWMEncoder2* Create()
	{
		IWMEncoder2* encoder = (IWMEncoder2*)Marshal.AllocHGlobal(sizeof(IWMEncoder2));
		encoder->RunState = Stopped;
		encoder->mSession = GCHandle.ToIntPtr(GCHandle.Alloc(new Session()));
		return encoder;
	}

	public static void Release(IWMEncoder2* encoder)
	{
		GCHandle handle = GCHandle.FromIntPtr(encoder->mSession);
		((Session)handle.Target).StopGrabbing();
		handle.Free();
		Marshal.FreeHGlobal((IntPtr)encoder);
	}

	private Session State
	{
		get { return (Session)GCHandle.FromIntPtr(mSession).Target; }
	}

	/// <summary>The screen area to record, the file to write, and the settings.</summary>
	public void PrepareToEncode(Rectangle area, string outputFile, IWMEncProfile2* profile)
	{
		if (area.Width <= 0 || area.Height <= 0)
			throw new ArgumentException("The record area is empty.");
		if (String.IsNullOrEmpty(outputFile))
			throw new ArgumentException("No output file.");
		if (profile->VideoFramesPerSecond <= 0)
			throw new ArgumentException("The frame rate must be positive.");
		Session s = State;
		s.Area = area;
		s.OutputFile = outputFile;
		s.Profile = *profile;
	}

	/// <summary>Starts a new recording, or resumes a paused one.</summary>
	public void Start()
	{
		Session s = State;
		if (s.OutputFile == null)
			throw new InvalidOperationException("The encoder is not prepared.");
		if (RunState == Stopped)
		{
			s.Frames.Clear();
			s.Clock.Reset();
		}
		RunState = Running;
		s.StartGrabbing();
	}

	public void Pause()
	{
		if (RunState != Running)
			throw new InvalidOperationException("The encoder is not running.");
		State.StopGrabbing();
		RunState = Paused;
	}

	/// <summary>Ends the recording and writes the output file.</summary>
	public void Stop()
	{
		if (RunState == Stopped)
			throw new InvalidOperationException("The encoder is not running.");
		Session s = State;
		s.StopGrabbing();
		RunState = Stopped;
		s.Write();
	}

	/// <summary>Milliseconds spent recording, pauses left out.</summary>
	public long EncodingTime
	{
		get { return State.Clock.ElapsedMilliseconds; }
	}

	private class Session
	{
		public Rectangle Area;
		public string OutputFile;
		public IWMEncProfile2 Profile;
		public readonly List<byte[]> Frames = new List<byte[]>();
		public readonly Stopwatch Clock = new Stopwatch();
		private Timer mTimer;

		public void StartGrabbing()
		{
			Clock.Start();
			mTimer = new Timer(delegate { Grab(); }, null, 0, 1000 / Profile.VideoFramesPerSecond);
		}

		public void StopGrabbing()
		{
			Clock.Stop();
			if (mTimer == null)
				return;
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				mTimer.Dispose(done);
				done.WaitOne();
			}
			mTimer = null;
		}

		private void Grab()
		{
			using (Bitmap frame = new Bitmap(Area.Width, Area.Height))
			using (Graphics g = Graphics.FromImage(frame))
			using (MemoryStream png = new MemoryStream())
			{
				// Only the part on the screen can be copied; the rest stays black.
				g.Clear(Color.Black);
				Rectangle visible = Rectangle.Intersect(Area, System.Windows.Forms.SystemInformation.VirtualScreen);
				if (!visible.IsEmpty)
					g.CopyFromScreen(visible.Location, new Point(visible.X - Area.X, visible.Y - Area.Y), visible.Size);
				frame.Save(png, ImageFormat.Png);
				lock (Frames)
					Frames.Add(png.ToArray());
			}
		}

		public void Write()
		{
			using (BinaryWriter w = new BinaryWriter(File.Create(OutputFile)))
			{
				w.Write(new[] { 'W', 'M', 'E', 'S' });
				w.Write(Profile.VideoFramesPerSecond);
				w.Write(Area.Width);
				w.Write(Area.Height);
				w.Write(Profile.VideoFourCC);
				lock (Frames)
				{
					w.Write(Frames.Count);
					foreach (byte[] frame in Frames)
					{
						w.Write(frame.Length);
						w.Write(frame);
					}
				}
			}
		}
	}
}

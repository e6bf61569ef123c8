/*
 * Holds the settings for a screen recording and pointers to an encoder and a profile, which are
 * created on first use through the private Encoder and Profile getters. The constructor throws
 * unless the shared flag `GlobalVariables.IsWindowsMediaEncoderWorking` is true. Otherwise it sets
 * the defaults, with an empty record area and a zero duration. Dispose(true) passes cleanup on to
 * Clear. ToFourCC packs a four-character code into an int, with the first character in the low
 * byte.
 */
#pragma warning disable 0108, 1591

namespace TELTATRO.ScreenRecorderKit
{
	using System;
	using System.Drawing;
	using TELTATRO.CoreKit;

	// **************************
	// Public type definitions
	// **************************

	public enum ScreenRecorderState
	{
		Stopped = 5,
		Stopping = 4,
		Starting = 1,
		Running = 2,
		Paused = 3,
		Pausing = 7,
		Preprocess = 6
	}

	public partial class ScreenRecorder : IDisposable
	{
		private int mDuration;

		unsafe private IWMEncoder2* mEncoder;
		unsafe private IWMEncProfile2* mProfile;
		private Rectangle mRecordArea;

		// *********************** 
		// Public properties
		// ***********************
		public int Duration
		{
			get
			{
				// While stopped, the value last stored through the private setter is returned; in
				// any other state GetDuration is called on every read.
				if (this.State == ScreenRecorderState.Stopped)
				{
					return this.mDuration;
				}

				else
				{
					return this.GetDuration();
				}
			}

			private set
			{
				this.mDuration = value;
			}
		}
		
		public Rectangle RecordArea
		{
			get
			{
				return this.mRecordArea;
			}

			set
			{
				// Odd sizes are rounded up by one so both dimensions stay even, so 641x481 becomes
				// 642x482. A negative odd value gives a remainder of -1 and is left unchanged.
				if (value.Width % 2 == 1)
				{
					value.Width++;
				}

				if (value.Height % 2 == 1)
				{
					value.Height++;
				}

				this.mRecordArea = value;
			}
		}

		// ************************
		// Private properties
		// ************************
		unsafe private IWMEncoder2* Encoder
		{
			get
			{
				// The constructor sets this pointer to null, so the first read runs InitEncoder
				// and later reads reuse the result.
				if (mEncoder == null)
				{
					this.InitEncoder();
				}

				return this.mEncoder;
			}
		}
		
		unsafe private IWMEncProfile2* Profile
		{
			get
			{
				// Lazy creation works the same way as for Encoder, through InitProfile.
				if (this.mProfile == null)
				{
					this.InitProfile();
				}

				return this.mProfile;
			}
		}

		// Video Format
		int bitRate;

		public int BitRate
		{
			get
			{
				return this.bitRate;
			}

			set
			{
				this.bitRate = value;
			}
		}
		
		int bufferSize;
		public int BufferSize
		{
			get
			{
				return this.bufferSize;
			}

			set
			{
				this.bufferSize = value;
			}
		}
		
		int frameRate;		// frame per second
		public int FrameRate
		{
			get
			{
				return this.frameRate;
			}

			set
			{
				this.frameRate = value;
			}
		}
		
		int imageSharpness;
		public int ImageSharpness
		{
			get
			{
				return this.imageSharpness;
			}

			set
			{
				this.imageSharpness = value;
			}
		}

		string outputFileName;
		public string OutputFileName
		{
			get
			{
				return this.outputFileName;
			}

			set
			{
				this.outputFileName = value;
			}
		}

		// ******************************
		// Constructor and Destructor
		// ******************************
		unsafe public ScreenRecorder()
		{
			// The check runs before any field is assigned, so a failed construction sets no
			// defaults.
			if (TELTATRO.CoreKit.GlobalVariables.IsWindowsMediaEncoderWorking == false)
			{
				throw new Exception("Windows Media Encoder is not working. Use TELTATRO.WindowsMediaEncoderKit to install WME and/or its Vista hotfix.");
			}

			this.Duration = 0;
			this.mEncoder = null;
			this.mProfile = null;
			
			this.OutputFileName = "";
			this.BitRate = 400000;
			this.BufferSize = 5000;
			this.FrameRate = 10;
			this.ImageSharpness = 100;
			// This goes through the RecordArea setter, and Empty's zero sizes are already even.
			this.RecordArea = Rectangle.Empty;
		}

		private void DisposeManagedResources()
		{
			this.Clear();
		}

		private void DisposeUnmanagedResources()
		{
		}

		// *********************
		// Private functions
		// *********************

		static private int ToFourCC(string code)
		{
			string s;
			string s1 = null;
			string s2 = null;
			string s3 = null;
			string s4 = null;

			// Each character is expected to be at most 0xFF, so that it yields exactly two hex
			// digits.
			if (code.Length != 4)
			{
				throw new ArgumentException("code must be four characters.", "code");
			}

			// First find the Hex for the Ascii characters
			s1 = Convert.ToUInt32(code[0]).ToString("x2");
			s2 = Convert.ToUInt32(code[1]).ToString("x2");
			s3 = Convert.ToUInt32(code[2]).ToString("x2");
			s4 = Convert.ToUInt32(code[3]).ToString("x2");
			
			// combine all the characters in reverse order
			s = s4 + s3 + s2 + s1;
			return int.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier);
		}

		// *************************
		// from IDisposable
		// *************************
		protected virtual void Dispose(bool disposing)
		{
			// Only the disposing path does any work, by calling Clear. The other path calls an
			// empty method.
			if (disposing)
			{
				this.DisposeManagedResources();
			}

			else
			{
				this.DisposeUnmanagedResources();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Dispose has already run the cleanup, so finalization is skipped.
			GC.SuppressFinalize(this);
		}
	}
}

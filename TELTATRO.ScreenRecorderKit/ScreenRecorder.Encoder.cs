#pragma warning disable 0108, 1591

namespace TELTATRO.ScreenRecorderKit
{
	using System;

	public partial class ScreenRecorder
	{
		// *********************** 
		// Public properties
		// ***********************
		public ScreenRecorderState State
		{
			get
			{
				unsafe
				{
					// Without an encoder nothing runs.
					if (this.mEncoder == null)
					{
						return ScreenRecorderState.Stopped;
					}

					return (ScreenRecorderState)this.mEncoder->RunState;
				}
			}
		}

		// *********************
		// Public functions
		// *********************

		/// <summary>
		/// Sets the encoder up to record RecordArea into OutputFileName with the profile.
		/// </summary>
		unsafe public bool TryInit()
		{
			try
			{
				this.Encoder->PrepareToEncode(this.RecordArea, this.OutputFileName, this.Profile);
				return true;
			}

			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Starts recording, or resumes a paused recording.
		/// </summary>
		unsafe public bool TryStart()
		{
			try
			{
				this.Encoder->Start();
				return true;
			}

			catch (Exception)
			{
				return false;
			}
		}

		unsafe public bool TryPause()
		{
			try
			{
				this.Encoder->Pause();
				return true;
			}

			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Ends the recording, which writes the output file, and keeps its length in Duration.
		/// </summary>
		unsafe public bool TryStop()
		{
			try
			{
				this.Encoder->Stop();
				this.Duration = this.GetDuration();
				return true;
			}

			catch (Exception)
			{
				return false;
			}
		}

		// *********************
		// Private functions
		// *********************

		/// <summary>
		/// Milliseconds recorded so far, pauses left out.
		/// </summary>
		unsafe private int GetDuration()
		{
			if (this.mEncoder == null)
			{
				return 0;
			}

			return (int)this.mEncoder->EncodingTime;
		}

		unsafe private void InitEncoder()
		{
			this.mEncoder = IWMEncoder2.Create();
		}

		unsafe private void InitProfile()
		{
			this.mProfile = IWMEncProfile2.Create();
			this.mProfile->VideoFourCC = ToFourCC("MSS2");
			this.mProfile->VideoBitRate = this.BitRate;
			this.mProfile->VideoBufferSize = this.BufferSize;
			this.mProfile->VideoFramesPerSecond = this.FrameRate;
			this.mProfile->VideoImageSharpness = this.ImageSharpness;
		}

		/// <summary>
		/// Releases the encoder and the profile.
		/// </summary>
		unsafe private void Clear()
		{
			if (this.mEncoder != null)
			{
				IWMEncoder2.Release(this.mEncoder);
				this.mEncoder = null;
			}

			if (this.mProfile != null)
			{
				IWMEncProfile2.Release(this.mProfile);
				this.mProfile = null;
			}
		}
	}
}

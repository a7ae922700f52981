using System;
using System.Threading;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace TelnoVel.Lotus
{
	/// <summary>
	/// The voice manager
	/// </summary>
	public class VoiceManager
	{
		/// <summary>
		/// Voice queue item
		/// </summary>
		public class Voice
		{
			public string name;
			public bool cancel = false;
		}

		private Voice _currentVoice = null;
		private SyncQueue<Voice> _voices = new SyncQueue<Voice>();

		private ManualResetEvent _runEvent = new ManualResetEvent(true);
		private AutoResetEvent _cancelEvent = new AutoResetEvent(false);
		private Thread _thread;

		/// <summary>
		/// Construct the manager and start our thread
		/// </summary>
		public VoiceManager()
		{
			_thread = new Thread(ThreadProc);
			_thread.Start();
		}

		/// <summary>
		/// Shut down
		/// </summary>
		public void Shutdown()
		{
			_runEvent.Reset();
            _voices.Enqueue(new Voice());
			_thread.Join();
		}

		/// <summary>
		/// Put a voice at the end of the queue
		/// </summary>
		public Voice QueueVoice(string name)
		{
			if (!GameMain.Instance.Info.voice)
				return null;
			Voice voice = new Voice();
			voice.name = name;
			_voices.Enqueue(voice);
			return voice;
		}

		/// <summary>
		/// Cancel a voice in the queue
		/// </summary>
		public void CancelVoice(Voice voice)
		{
			if (voice != null)
				voice.cancel = true;
		}

		/// <summary>
		/// Remove all voices in the queue
		/// </summary>
		public void CancelAllVoice()
		{
			_voices.Clear();
			_cancelEvent.Set();
		}

		/// <summary>
		/// This is our thread processing method
		/// </summary>
		private void ThreadProc()
		{
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
			
			while (_runEvent.WaitOne(0, false))
			{
				_currentVoice = _voices.Dequeue();

				// Process voice
				if (_currentVoice != null && !_currentVoice.cancel && !String.IsNullOrEmpty(_currentVoice.name))
				{
					_cancelEvent.Reset();
					SoundEffect sound = GameMain.Instance.Content.Load<SoundEffect>("Sounds/Voice/" + _currentVoice.name);
					SoundEffectInstance instance = sound.CreateInstance();
					instance.Volume = GameMain.Instance.Info.volumeVoice;
					instance.Play();
					while (instance.State == SoundState.Playing)
					{
						if (!_runEvent.WaitOne(0, false))
						{
							instance.Stop();
							break;
						}
						else if (_currentVoice.cancel || _cancelEvent.WaitOne(0, false)) 
						{
							instance.Stop();
							break;
						}
						Thread.Sleep(100);
					}
					instance.Dispose(); // don't want to slow routine down to wait for GC
				}
			}
		}
	}
}

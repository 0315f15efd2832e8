// Stands in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Audio): files are opened as on the
// device, and a player is Playing from Play() until Stop(); no sound is made.
using System;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
	public enum BgmStatus { Stopped, Playing }
	public enum SoundStatus { Stopped, Playing }

	public class Bgm
	{
		public Bgm(string fileName) { File.OpenRead(fileName).Dispose(); }
		public BgmPlayer CreatePlayer() { return new BgmPlayer(); }
	}

	public class BgmPlayer : IDisposable
	{
		public BgmStatus Status { get; private set; }
		public bool Loop { get; set; }
		public float Volume { get; set; }
		public void Play() { Status = BgmStatus.Playing; }
		public void Stop() { Status = BgmStatus.Stopped; }
		public void Dispose() { Stop(); }
	}

	public class Sound
	{
		public Sound(string fileName) { File.OpenRead(fileName).Dispose(); }
		public SoundPlayer CreatePlayer() { return new SoundPlayer(); }
	}

	public class SoundPlayer
	{
		public SoundStatus Status { get; private set; }
		public bool Loop { get; set; }
		public float Volume { get; set; }
		public void Play() { Status = SoundStatus.Playing; }
		public void Stop() { Status = SoundStatus.Stopped; }
	}
}

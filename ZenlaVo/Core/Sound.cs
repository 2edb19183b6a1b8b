/*
 * Plays a sound file asynchronously by file name through Helpers.PlaySound, unless
 * settings_disable_all_sound is set.
 */
namespace ZenlaVo.Core
{
	using System;

	/// <summary>
	/// Воспроизводит файл WAV
	/// </summary>
	public class Sound
	{
		public static void Play(string strFileName)
		{
			if (!ConfigParser.Instance.settings_disable_all_sound)
				Helpers.PlaySound(strFileName, IntPtr.Zero, Helpers.PlaySoundFlags.SND_ASYNC | Helpers.PlaySoundFlags.SND_FILENAME);
		}
	}
}

/*
 * Contract for a named plugin that can be started and stopped.
 */
using System.Windows.Forms;

using ZenlaVo.Controls;

namespace ZenlaVo.Core
{
	public interface mChatPlugin
	{
		string Name();
		void Start();
		void Stop();
	}
}

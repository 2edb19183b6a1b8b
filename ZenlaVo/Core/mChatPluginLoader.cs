/*
 * Holds plugins in a Hashtable that is created empty when the loader is built and is exposed as a
 * public field, so callers read and fill it directly.
 */
using System.Collections;

namespace ZenlaVo.Core
{
	/// <summary>
	/// Загрузчик плагинов
	/// </summary>
	public class mChatPluginLoader
	{
		/// <summary>
		/// Рабочая хешхаблица
		/// </summary>
		public Hashtable _plugins;

		/// <summary>
		/// Конструктор
		/// </summary>
		public mChatPluginLoader()
		{
			this._plugins = new Hashtable();
		}

		/// <summary>
		/// Загружаем плагины
		/// </summary>
		public void LoadPlugins()
		{
		}

		/// <summary>
		/// Останавливаем работу плагинов
		/// </summary>
		public void StopPlugins()
		{
		}
	}
}

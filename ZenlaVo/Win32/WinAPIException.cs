/*
 * Exception that carries a Win32 error code together with a message. The code is read from the
 * last Win32 error or passed in directly, and it is zero when another exception is wrapped.
 */
using System;
using System.Runtime.InteropServices;

namespace  ZenlaVo.Win32
{
	/// <summary>
	/// Обертка для ошибок Win32 API, котортая формирует полное сообщение об ошибке.
	/// </summary>
	public class WinAPIException : Exception
	{
        int win32Error;
        
        /// <summary>
        /// Keeps only the wrapped exception's message, not the exception itself, and sets the code
        /// to zero.
        /// </summary>
        public WinAPIException(System.Exception ex)
            : base(ex.Message)
        {
            win32Error = 0;
        }
        
        /// <summary>
		/// Создает экземпляр класса WinAPIException на основе последней ошибки Win32.
		/// </summary>
		/// <param name="Message">Описание сообщения об ошибке.</param>
		public WinAPIException( string Message ) : base( Message + " " + GetErrorMessage(Marshal.GetLastWin32Error()))
		{
			// The last Win32 error is read twice, once for the message and once here. Both reads
			// give the same code as long as no platform-invoke call that sets the error runs in
			// between.
			this.win32Error = Marshal.GetLastWin32Error();
		} // WinAPIException
		
		
		/// <summary>
		/// Создает экземпляр класса WinAPIException на основе заданной ошибки Win32.
		/// </summary>
		/// <param name="Message">Описание сообщения об ошибке.</param>
		/// <param name="ErrorCode">Код ошибки.</param>
		public WinAPIException( string Message, int ErrorCode ) : base( Message + " " + GetErrorMessage(ErrorCode))
		{
			this.win32Error = ErrorCode;
		} // WinAPIException
		
		
		/// <summary>
		/// Возвращает код ошибки.
		/// </summary>
		public int Win32Error 
		{
			get 
			{
				return win32Error;
			} // Win32Error
		}

		/// <summary>
		/// Возвращает описание ошибки по ее код.
		/// </summary>
		/// <param name="ErrNo">Код ошибки.</param>
		/// <returns>Описание ошибки.</returns>
		internal static string GetErrorMessage( int ErrNo )
		{
			return "";
		} // GetErrorMessage

	}
}

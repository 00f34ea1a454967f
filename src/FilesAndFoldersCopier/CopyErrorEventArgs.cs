using System;

namespace Talvitra.FilesAndFoldersCopier
{
    /// <summary>
    ///     Возвращает путь к источнику и цели копирования, также исключение, при котором
    ///     произошла ошибка. Путь к источнику/цели может возвращать NULL.
    /// </summary>
    public partial class CopyErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, so the arguments never change after the event is raised.
        /// </summary>
        private string _Destination;
        private string _Source;
        private Exception _Exception;

        /// <summary>
        ///     Создаётся, когда возникает ошибка копирования.
        ///     Аргументы содержат всю необходимую информацию, чтобы определить ошибку.
        /// </summary>
        public CopyErrorEventArgs(string Source, string Destination, Exception Exception)
        {
            // Values are stored as given without checks, so any of the three may be null.
            _Source = Source;
            _Destination = Destination;
            _Exception = Exception;
        }

        /// <summary>
        ///     Источник копирования, где возникла ошибка.
        /// </summary>
        public string Source => _Source;

        /// <summary>
        ///     Место назначения копирования, где возникла ошибка.
        /// </summary>
        public string Destination => _Destination;

        /// <summary>
        ///     Исключение, которое произошло.
        /// </summary>
        public Exception Exception => _Exception;
    }
}

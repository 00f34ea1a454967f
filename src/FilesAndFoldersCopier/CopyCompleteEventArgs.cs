using System;

namespace Talvitra.FilesAndFoldersCopier
{
    /// <summary>
    ///     Аргументы, возвращаемые эвентом CopyComplete.
    /// </summary>
    public partial class CopyCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor, so handlers see a fixed value for the lifetime of the
        /// arguments.
        /// </summary>
        private bool _Cancelled;

        /// <summary>
        ///     Информация о том, была ли операция отменена или нет.
        /// </summary>
        public bool Cancelled => _Cancelled;

        /// <summary>
        ///     Создаётся, когда операция копирования была завершена.
        /// </summary>
        public CopyCompleteEventArgs(bool Cancelled)
        {
            _Cancelled = Cancelled;
        }
    }
}

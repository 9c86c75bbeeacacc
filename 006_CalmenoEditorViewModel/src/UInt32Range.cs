namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Диапазон кадров: from Start up to End, End not included; (0, 0) is an empty selection.
    /// </summary>
    public struct UInt32Range
    {
        private uint _start;

        private uint _end;

        public UInt32Range(uint start, uint end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Первый кадр диапазона.
        /// </summary>
        public uint Start
        {
            get { return _start; }
        }

        /// <summary>
        /// Кадр, на котором диапазон заканчивается.
        /// </summary>
        public uint End
        {
            get { return _end; }
        }

        /// <summary>
        /// Количество кадров в диапазоне; 0 means nothing is selected.
        /// </summary>
        public uint Length
        {
            get { return _end - _start; }
        }
    }
}

namespace garvafen.Model
{
    using System;

    /// <summary>
    /// What an SDK callback reported: the callback's name and its values.
    /// </summary>
    public class BeamOpProperty
    {
        public string PropertyName { get; set; }
        public IntPtr RvBufferPtr { get; set; }
        public int DataSize { get; set; }
        public uint ClientID { get; set; }
        public bool PropertyValue { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A permission bit mask: 1 allows access, 2 create, 4 modify, 8 delete; other bits carry
    /// object-specific rights.
    /// </summary>
    public class SecurityMask
    {
        private const int AllowBit = 1;
        private const int NewBit = 2;
        private const int ModifyBit = 4;
        private const int DeleteBit = 8;

        public SecurityMask(int mask)
        {
            Mask = mask;
        }

        public int Mask { get; }

        public int MaskValue => Mask;

        public bool Allow => (Mask & AllowBit) != 0;

        public bool New => (Mask & NewBit) != 0;

        public bool Modify => (Mask & ModifyBit) != 0;

        public bool Delete => (Mask & DeleteBit) != 0;
    }
}

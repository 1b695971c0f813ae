// Replacement of the anti-cheat library's ObscuredInt: the value is kept XOR-ed with a random key, so
// it never stands in memory as it is.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        private readonly int _key;
        private readonly int _hiddenValue;

        private ObscuredInt(int value)
        {
            _key = Random.Shared.Next();
            _hiddenValue = value ^ _key;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value._hiddenValue ^ value._key;
        }

        public override string ToString()
        {
            return ((int)this).ToString();
        }
    }
}

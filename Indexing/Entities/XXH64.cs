namespace Indexing.Entities
{
    using System;
    using System.IO.Hashing;
    using System.Security.Cryptography;

    /// <summary>
    /// Adapts the incremental XxHash64 to the HashAlgorithm API, so callers such as ComputeHash get
    /// an 8-byte digest.
    /// </summary>
    public class XXH64 : HashAlgorithm
    {
        private XxHash64 _hash64;
        private byte[] _hash;

        public static new XXH64 Create()
        {
            return new XXH64();
        }

        private XXH64()
        {
            this._hash64 = new XxHash64();
        }

        public override void Initialize()
        {
            // Resetting lets one instance hash several inputs in turn; it leaves the cached digest
            // untouched.
            this._hash64.Reset();
        }

        public override byte[] Hash
        {
            get
            {
                // Null until HashFinal first runs.
                return this._hash;
            }
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // Appends only the cbSize bytes starting at ibStart.
            this._hash64.Append(array.AsSpan(ibStart, cbSize));
        }

        protected override byte[] HashFinal()
        {
            // Cached so the Hash property returns the last digest.
            this._hash = this._hash64.GetCurrentHash();
            return this._hash;
        }
    }
}

using System.Security.Cryptography;

namespace Utils
{
    class MethodStackSymbolDictionary : DeriveBytes
    {
        private DeriveBytes inner;
        public MethodStackSymbolDictionary(string password, byte[] salt, string hashName, int iterations)
        {
            this.inner = new PasswordDeriveBytes(password, salt, hashName, iterations);
        }
        public override byte[] GetBytes(int cb)
        {
            return inner.GetBytes(cb);
        }
        public override void Reset()
        {
            inner.Reset();
        }
    }
}

/*
 * An exception that carries an ExceptionBundle deserialized from JSON. If parsing throws, the
 * bundle instead wraps a new exception that holds the raw JSON in its Data. Message prefers the
 * bundle's display message. QuoteDrive walks the inner-exception chain to find a convertible
 * exception.
 */
using System;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public class ClientScope : Exception
    {
        public ClientScope(String message, String bundleJson) : base(message)
        {
            try
            {
                Bundle = JsonConvert.DeserializeObject<ExceptionBundle>(bundleJson);
            }
            catch (Exception e)
            {
                var wrappedE = new Exception(ViewTree.PublishGroup(66581), e);
                wrappedE.Data[ViewTree.PublishGroup(66658)] = bundleJson;
                Bundle = new ExceptionBundle(wrappedE);
            }
        }

        public ExceptionBundle Bundle { get; private set; }

        public bool PublishGroup<T>() where T : Exception
        {
            // Compares exact full type names, so a bundle recording a subclass of T does not match
            // T.
            return string.Equals(Bundle.ExceptionType, typeof(T).FullName);
        }

        public override string Message => Bundle?.DisplayMessage ?? base.Message;

        /// <summary>
        /// Returns StubProvider's conversion of the outermost exception in the chain that
        /// StoreOptions.PublishGroup recognises. Returns null when none is recognised.
        /// </summary>
        public static ClientScope QuoteDrive(Exception exception)
        {
            if (StoreOptions.PublishGroup(exception) != null)
            {
                return StubProvider.PublishGroup(exception);
            }
            else if (exception.InnerException != null)
            {
                return QuoteDrive(exception.InnerException);
            }
            return null;
        }
    }
}

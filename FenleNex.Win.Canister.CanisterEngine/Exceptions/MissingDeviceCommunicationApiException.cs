/*
 * Exception type with the standard set of constructors (none, message, message plus inner
 * exception, and serialization), adding no data or behaviour of its own beyond the base exception.
 */
namespace FenleNex.Win.Canister.CanisterEngine.Exceptions;

[Serializable]
public class MissingDeviceCommunicationApiException : Exception
{
   public MissingDeviceCommunicationApiException()
   {
   }

   protected MissingDeviceCommunicationApiException(System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context) : base(info, context)
   {
   }

   public MissingDeviceCommunicationApiException(string message) : base(message)
   {
   }

   public MissingDeviceCommunicationApiException(string message, Exception innerException) : base(message,
      innerException)
   {
   }
}

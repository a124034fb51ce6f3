/*
 * Length-specific ProcessingException whose three constructors pass message and inner exception
 * straight to the base.
 */
using System;

internal sealed class DataLengthException : ProcessingException {
   public DataLengthException() {
   }

   public DataLengthException(string message) : base(message) {
   }

   public DataLengthException(string message, Exception innerException) : base(message, innerException) {
   }
}

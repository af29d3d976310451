namespace TalriVia
{
   /// <summary>
   /// Implementers report one action message per call; callers stop asking once an empty string is
   /// returned or abort is set.
   /// </summary>
   public interface ActionDialog_Interface
   {
      /// <summary>
      /// Gets the next action message
      /// </summary>
      /// <param name="abort">true if the user or action cancelled, need to stop everything</param>
      /// <returns>the message of the next action or an empty string on success</returns>
      string GetNextActionMessage(
         ref bool abort
         );
   }
}

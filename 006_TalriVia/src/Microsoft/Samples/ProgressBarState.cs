namespace Microsoft.Samples
{
   /// <summary>
   /// Represents the possible states of the progress bar in the task dialog.
   /// </summary>
   public enum ProgressBarState
   {
      /// <summary>
      /// Normal progress bar operation (green)
      /// </summary>
      Normal = 1,
      /// <summary>
      /// An error has occurred (red)
      /// </summary>
      Error = 2,
      /// <summary>
      /// The operation is paused (yellow)
      /// </summary>
      Paused = 3
   }
}

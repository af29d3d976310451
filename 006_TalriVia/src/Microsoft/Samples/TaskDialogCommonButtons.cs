using System;

namespace Microsoft.Samples
{
   /// <summary>
   /// Represents the common buttons that can be hosted in a standard
   /// Win32 Task Dialog.
   /// </summary>
   [System.Flags]
   public enum TaskDialogCommonButtons
   {
      /// <summary>
      /// No common buttons.
      /// </summary>
      None = 0x0000,
      /// <summary>
      /// OK button.
      /// </summary>
      Ok = 0x0001,
      /// <summary>
      /// Yes button.
      /// </summary>
      Yes = 0x0002,
      /// <summary>
      /// No button.
      /// </summary>
      No = 0x0004,
      /// <summary>
      /// Cancel button.
      /// </summary>
      Cancel = 0x0008,
      /// <summary>
      /// Retry button.
      /// </summary>
      Retry = 0x0010,
      /// <summary>
      /// Close button.
      /// </summary>
      Close = 0x0020
   }
}

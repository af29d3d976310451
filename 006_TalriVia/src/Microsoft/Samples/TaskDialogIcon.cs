namespace Microsoft.Samples
{
   /// <summary>
   /// Indicates which icon should be displayed in the upper left corner of the task dialog.
   /// </summary>
   public enum TaskDialogIcon : uint
   {
      None								= 0 ,
      /// <summary>
      /// These are MAKEINTRESOURCE values of negative ids; -1 as a 16-bit unsigned number is 65535,
      /// -2 is 65534.
      /// </summary>
      Warning       = 65535,     //MAKEINTRESOURCE(-1)
      Error         = 65534,     //MAKEINTRESOURCE(-2)
      Information   = 65533,     //MAKEINTRESOURCE(-3)
      Shield        = 65532      //MAKEINTRESOURCE(-4)
   }
}

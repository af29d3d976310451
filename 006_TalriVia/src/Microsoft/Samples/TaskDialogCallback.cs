namespace Microsoft.Samples
{
   /// <summary>
   /// A generic delegate that represents the anonymous notification
   /// method that is defined for each TaskDialog call.
   /// </summary>
   /// <param name="taskDialog">
   /// The ActiveTaskDialog instance that spawned the notification.
   /// </param>
   /// <param name="args">
   /// Notification data for the TaskDialogNotification and ShowDialog calls.
   /// </param>
   /// <param name="callbackData">
   /// Data that is passed in by the callback method.
   /// </param>
   /// <returns>
   /// For TaskDialogArgsNavigated, return true to enable click protection for all buttons;
   /// click protection is automatically re-enabled after released the first time.
   /// For TaskDialogArgsHyperlinkClick and TaskDialogArgsButtonClicked notifications,
   /// return true to suppress dialog closing if a button is clicked.
   /// For other arguments, return value is unused. 
   /// </returns>
   public delegate bool TaskDialogCallback(
      ActiveTaskDialog taskDialog,
      TaskDialogNotificationArgs args,
      object callbackData);
}

namespace TELRAVIK.UpdateService.Common
{
   /// <summary>
   /// Method signature called on the main thread when validation is finished.
   /// </summary>
   /// <param name="preValidate"> If true, prevalidation; false post-valdation </param>
   public delegate void ValidationFinished(bool preValidate);
}

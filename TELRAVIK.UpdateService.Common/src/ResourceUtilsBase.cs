namespace TELRAVIK.UpdateService.Common
{
	/// <summary>
	/// This class holds methods that interface with the resource file.
	/// </summary>
	/// <remarks>
	/// Each application only has one ResourceManager, so sharing is fine.
	/// </remarks>
	public class ResourceUtilsBase : IResourceUtils
	{
		/// <summary>
		/// Gets the name of the update service.
		/// </summary>
		public virtual string UpdateServiceName
		{
			// Fixed default name; derived classes may override it.
			get { return "TELRAVIK Update Service"; }
		}
	}
}

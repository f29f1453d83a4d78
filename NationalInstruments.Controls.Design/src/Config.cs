/*
 * Holds constant strong-name key strings used to compose assembly identity text.
 */
namespace NationalInstruments.Controls.Design
{
	internal static class Config
	{
		public const string PublicKey = "00240000048000009400000006020000002400005253413100040000010001005dc92d2ce606c339377a044a3a35d91e3072e5a10f98188ebff606a146bd89967481632dc3a6323677c154a041faa37a54b1359062bf43f002881f567e09aa4d7afe8297768fcc02158ae86814aa93a508396eecad5ae3c78b05003e7b65f63a20becd9c2fa38b55ee95514eafc6efb594005f25fcfd1fd235906d30918124b9";
		/// <summary>
		/// Built by constant concatenation, so it stays a compile-time constant that can be
		/// appended to an assembly name where only constants are allowed, such as attribute
		/// arguments.
		/// </summary>
		public const string PublicKeyIdentifier = ", PublicKey=" + PublicKey;
		/// <summary>
		/// A complete name-plus-key identity for the DynamicProxyGenAssembly2 assembly.
		/// </summary>
		public const string MoqPublicKeyIdentifier = "DynamicProxyGenAssembly2, " + "PublicKey=0024000004800000940000000602000000240000525341310004000001000100c547cac37abd99c8db225ef2f6c8a3602f3b3606cc9891605d02baa56104f4cfc0734aa39b93bf7852f7d9266654753cc297e7d2edfe0bac1cdcf9f717241550e0a7b191195b7667bb4f64bcb8e2121380fd1d9d46ad2d92d2d15605093924cceaf74c4861eff62abf69b9291ed0a340e113be11e6a7d3113e92484cf7045cc7";
	}
}

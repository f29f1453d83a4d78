using System.Runtime.CompilerServices;

// The design assemblies of the Booleans and Numerics libraries build on these internal helpers. The
// shipped build named them with Config.PublicKeyIdentifier; this build is not signed.
[assembly: InternalsVisibleTo("NationalInstruments.Controls.Booleans.Design")]
[assembly: InternalsVisibleTo("NationalInstruments.Controls.Numerics.Design")]
[assembly: InternalsVisibleTo("Tests")]

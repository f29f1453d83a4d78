using Microsoft.Windows.Design;

// The designer reads the attribute table of the type named here when it loads this assembly.
[assembly: ProvideMetadata(typeof(NationalInstruments.Controls.Design.RegisterMetadata))]

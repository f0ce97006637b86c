using System.Runtime.InteropServices;
using Rhino.PlugIns;

// Plug-in description attributes, shown by Rhino's plug-in manager.
[assembly: PlugInDescription(DescriptionType.Organization, "Beltaria")]
[assembly: PlugInDescription(DescriptionType.Email, "support@addpath.example")]

// The Guid identifies the plug-in to Rhino; it must not change.
[assembly: Guid("745eb056-5a43-4e86-b6da-521480cc049b")]

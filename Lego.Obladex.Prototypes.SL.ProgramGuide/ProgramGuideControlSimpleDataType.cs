/*
 * Exports, as a shared composition part under the ID "ProgramGuidePlugin", the simple data type
 * whose data class is ProgramGuideSimpleData.
 */
using System.ComponentModel.Composition;
using NationalInstruments.GuidedHelpFramework.Interfaces;

namespace Lego.Obladex.Prototypes.SL.ProgramGuide
{
	/// <summary>
	/// Summary description for ProgramGuideControlSimpleDataType.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ISimpleDataType))]
    [ExportMetadata("UniqueID", "ProgramGuidePlugin")]
	public sealed class ProgramGuideControlSimpleDataType : SimpleDataType<ProgramGuideSimpleData>
	{
		public ProgramGuideControlSimpleDataType()
		{     
		}
	}
}

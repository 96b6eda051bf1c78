#region Using Directives

using System.ComponentModel.Composition;
using NationalInstruments.GuidedHelpFramework.Interfaces;

#endregion

namespace Lego.Obladex.Prototypes.SL.ProgramAnimation
{
    /// <summary>
    /// Shares the UniqueID "ProgramAnimationPlugin" with the control type, which pairs this data
    /// with that control.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportMetadata("UniqueID", "ProgramAnimationPlugin")] // DEFINE THE UNIQUE ID FOR THE CONTROL DATA TYPE DEFINITION
    [Export(typeof(ISimpleDataType))]
    public sealed class ProgramAnimationControlSimpleDataType : SimpleDataType<ProgramAnimationControlSimpleData>
    {
    }
}

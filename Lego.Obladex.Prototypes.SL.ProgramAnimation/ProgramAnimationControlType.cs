#region Using Directives

using System.ComponentModel.Composition;
using NationalInstruments.GuidedHelpFramework.Interfaces;

#endregion

namespace Lego.Obladex.Prototypes.SL.ProgramAnimation
{
    /// <summary>
    /// As part of this classes definition it refers to the Composition metadata by the 
    /// string "ProgramAnimationPlugin". Uses this string to be able to tell if the Y3 file is missing 
    /// a link to the external control
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportMetadata("UniqueID", "ProgramAnimationPlugin")] // DEFINE THE UNIQUE ID FOR THE CONTROL TYPE DEFINITION
    [Export(typeof(ISimpleControlType))]
    public sealed class ProgramAnimationControlType : SimpleControlType<ProgramAnimationControl>
    {
        /// <summary>
        /// Name is the label shown for this control type. The UniqueID metadata must match
        /// ProgramAnimationControlSimpleDataType and the UniqueID set in
        /// ProgramAnimationControlSimpleData.
        /// </summary>
        public ProgramAnimationControlType()
        {
            Name = "Program Animation"; //Set the name of the object - this is a key thing because this is how 
            // you can have other objects use the control.
        }
    }
}

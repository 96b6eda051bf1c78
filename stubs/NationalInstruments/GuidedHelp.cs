// Stand-in for the editor's guided-help interfaces that the plug-ins call (called members only).
namespace NationalInstruments.GuidedHelpFramework.Interfaces
{
    /// <summary>The files of a lesson, by key.</summary>
    public interface IMediaDictionary
    {
        /// <summary>The bytes stored under the key, or null when there is none.</summary>
        byte[] GetFileData(string fileName);
    }

    /// <summary>What the guided help offers a plug-in.</summary>
    public interface IGuidedHelpAPI
    {
        IMediaDictionary MediaDictionary { get; }
    }
}

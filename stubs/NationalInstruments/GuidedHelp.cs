// Stand-in for the editor's guided-help interfaces and base classes that the plug-ins call or
// derive from (called members only). The base classes create their control or data object.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Xml;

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

    /// <summary>A view that switches between authoring and showing.</summary>
    public interface IModeContainer
    {
        void SetMode(bool editMode);
    }

    /// <summary>The view of a lesson item; its DataContext is the item's data.</summary>
    public interface ISimpleControl : IModeContainer
    {
    }

    /// <summary>A kind of lesson view that the guided help offers (an MEF export contract).</summary>
    public interface ISimpleControlType
    {
        string Name { get; }
        ISimpleControl CreateControl();
    }

    public abstract class SimpleControlType<TControl> : ISimpleControlType where TControl : UserControl, ISimpleControl, new()
    {
        public string Name { get; set; }

        public ISimpleControl CreateControl() { return new TControl(); }
    }

    /// <summary>A kind of lesson data that the guided help stores (an MEF export contract).</summary>
    public interface ISimpleDataType
    {
        AbstractSimpleData CreateData();
    }

    public abstract class SimpleDataType<TData> : ISimpleDataType where TData : AbstractSimpleData, new()
    {
        public AbstractSimpleData CreateData() { return new TData(); }
    }

    /// <summary>The data of a lesson item: its properties raise SimpleDataChanged and PropertyChanged.</summary>
    public abstract class AbstractSimpleData : INotifyPropertyChanged
    {
        /// <summary>Pairs the data with its control type (the exports' UniqueID metadata).</summary>
        public string UniqueID { get; set; }

        /// <summary>The version stored with the data.</summary>
        public abstract string Version { get; }

        public event EventHandler SimpleDataChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaiseSimpleDataChanged() { SimpleDataChanged?.Invoke(this, EventArgs.Empty); }

        protected void RaisePropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }

    /// <summary>Data that writes and reads itself inside the element the guided help opens for it.</summary>
    public interface IParseGenerateRaw
    {
        void Generate(XmlWriter xmlWriter);
        bool TryParse(XmlReader xmlReader);
    }

    /// <summary>Data that names the media dictionary files it depends on.</summary>
    public interface IUsesMediaDictionary
    {
        IEnumerable<string> GetFileNameList();
    }
}

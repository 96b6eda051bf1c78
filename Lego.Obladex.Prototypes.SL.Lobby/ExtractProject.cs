namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// use for the extraction projects
    /// </summary>
    public enum ExtractProject
    {
        RecentProject,
        TemplateProject
    }
}

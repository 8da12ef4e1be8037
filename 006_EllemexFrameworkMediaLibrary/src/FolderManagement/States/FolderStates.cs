namespace Ellemex.Framework.MediaLibrary.FolderManagement.States
{
    /// <summary>
    /// A folder that the database does not hold yet: saving adds it, unless it was removed or
    /// superseded first.
    /// </summary>
    internal class AddToDbState : IState
    {
        private readonly IStateSource source;
        private bool dropped;

        public AddToDbState(IStateSource source)
        {
            this.source = source;
        }

        public void Save(MediaLibrary mediaLibrary)
        {
            if (dropped) return;
            source.Save(mediaLibrary);
            source.CurrentState = new LoadedFromDbState(source);
        }

        public bool Remove()
        {
            dropped = true;
            return true;
        }

        public bool Supersede()
        {
            return Remove();
        }
    }

    /// <summary>
    /// A folder the database holds: saving writes its settings, or deletes it once it was removed
    /// or superseded.
    /// </summary>
    internal class LoadedFromDbState : IState
    {
        private readonly IStateSource source;
        private bool removing;

        public LoadedFromDbState(IStateSource source)
        {
            this.source = source;
        }

        public void Save(MediaLibrary mediaLibrary)
        {
            if (removing)
                source.Remove(mediaLibrary);
            else
                source.Save(mediaLibrary);
        }

        public bool Remove()
        {
            removing = true;
            return true;
        }

        public bool Supersede()
        {
            return Remove();
        }
    }
}

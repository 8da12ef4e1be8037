using System.Collections.Generic;
using System.Data.Objects;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// Entity with a dictionary of modifications.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entity.</typeparam>
    public class EntityWithModifications<TEntity>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityWithModifications&lt;TEntity&gt;"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="modifications">The dictionary of modifications.</param>
        public EntityWithModifications(TEntity entity, IDictionary<string, Modification> modifications)
        {
            // Both values are stored as given, with no null check, so a null entity or dictionary
            // passes through unchanged.
            Entity = entity;
            // The dictionary is kept by reference rather than copied, so later changes to it by
            // the caller show through this property.
            Modifications = modifications;
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        public TEntity Entity { get; private set; }
        
        /// <summary>
        /// Gets the dictionary of modifications.
        /// </summary>
        public IDictionary<string, Modification> Modifications { get; private set; }
    }
}

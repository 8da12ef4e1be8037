using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// Provides extension methods for the <see cref="System.Data.Objects.ObjectStateEntry"/> class.
    /// </summary>
    static class ObjectStateEntryExtensions
    {
        /// <summary>
        /// Gets the entity of the state entry and a modifications dictionary.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <param name="self">The object state entry.</param>
        /// <returns>
        /// The entity of the state entry and a modifications dictionary.
        /// </returns>
        public static EntityWithModifications<TEntity> GetEntityWithModifications<TEntity>(this ObjectStateEntry self)
        {
            if (self == null)
            {
                throw new ArgumentNullException("self");
            }

            var modifications = new Dictionary<string, Modification>();

            // Only properties the change tracker reports as modified are read, so an unchanged
            // entity gets an empty dictionary.
            foreach (var propertyName in self.GetModifiedProperties())
            {
                // Each ordinal is looked up by name in its own record, so original and current
                // values need not share column positions.
                var oldValue = self.OriginalValues.GetValue(self.OriginalValues.GetOrdinal(propertyName));
                var newValue = self.CurrentValues.GetValue(self.CurrentValues.GetOrdinal(propertyName));
                // Add throws on a duplicate name, so each property name must appear only once.
                modifications.Add(propertyName, new Modification(oldValue, newValue));
            }

            // The cast throws InvalidCastException when the tracked entity is not a TEntity.
            return new EntityWithModifications<TEntity>((TEntity)self.Entity, modifications);
        }
    }
}

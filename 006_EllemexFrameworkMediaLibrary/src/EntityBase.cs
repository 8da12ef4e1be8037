using System;
using System.Collections.Generic;
using System.Data;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// A base class for all database entities in Media Manager
    /// </summary>
    public abstract class EntityBase : EntityObject, IReferentialIntegritySupport
    {
        /// <summary>
        /// A cache of key properties per entity type. It is static and unsynchronised, so it is
        /// shared by every context.
        /// </summary>
        private static readonly IDictionary<Type, PropertyInfo> primaryKeyProperties =
            new Dictionary<Type, PropertyInfo>();

        private readonly Entities context;

        private bool isDeleted;


        /// <summary>
        /// Creates a new instance of an entity object.
        /// </summary>
        protected EntityBase()
        {
            // The entity is bound to whichever context is active when it is built. The Context
            // getter throws if none was active.
            context = MediaLibrary.ActiveContext;
        }

        /// <summary>
        /// The context in which this object was created
        /// </summary>
        public Entities Context
        {
            get
            {
                if (context == null)
                {
                    throw new InvalidOperationException("Context not set.");
                }

                // Every access through Context checks thread affinity against the owning library.
                context.MediaLibrary.VerifyAccess();
                return context;
            }
        }

        /// <summary>
        /// The database to which this instance is bound
        /// </summary>
        public MediaLibrary MediaLibrary
        {
            get { return Context.MediaLibrary; }
        }

        /// <summary>
        /// Indicates if this entity has either been explicitly deleted or detached
        /// </summary>
        public bool IsDeleted
        {
            get { return isDeleted; }

            set
            {
                if (isDeleted != value)
                {
                    isDeleted = value;

                    ObjectStateEntry stateEntry;
                    // Dependents are removed only when the flag goes from false to true and the
                    // entity is still tracked. Setting it back to false undoes nothing.
                    if (value && EntityState != EntityState.Detached && EntityKey != null &&
                        Context.ObjectStateManager.TryGetObjectStateEntry(EntityKey, out stateEntry))
                    {
                        RemoveDependentEntitiesFromContext(stateEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Accesses the context in which this object was created. Unlike the Context property, this one
        /// doesn't verify thread affinity. It is therfore possible to use this instance outside of 
        /// the database thread. Use with caution!
        /// </summary>
        protected Entities InternalContext
        {
            get
            {
                if (context == null)
                {
                    throw new InvalidOperationException("Context not set.");
                }
                return context;
            }
        }

        /// <summary>
        /// Detaches the object represented by the specifed state entry, but only if its conditions
        /// for removal are met (dependent on the implementation)
        /// </summary>
        /// <param name="stateEntry">The state entry corresponding to this object</param>
        public void RemoveDependentEntitiesFromContext(ObjectStateEntry stateEntry)
        {
            if (OnRemovingDependentEntitiesFromContext(stateEntry))
            {
                OnRemoveDependentEntitiesFromContext(stateEntry);
            }
        }

        /// <summary>
        /// Detaches all dependents of the object represented by the specifed state entry.
        /// While doing so, it also checks if those dependents are flagged to be removed
        /// (i.e. they return true from OnRemovingDependentEntitiesFromContext).
        /// </summary>
        /// <param name="stateEntry">The state entry corresponding to this object</param>
        public static void RemoveFromContext(ObjectStateEntry stateEntry)
        {
            if (stateEntry != null && stateEntry.State != EntityState.Detached)
            {
                var entityBase = stateEntry.Entity as EntityBase;
                // Delete detaches Added entries right away. Any other entry is marked Deleted, and
                // AcceptChanges then drops it from the context without writing to the database.
                stateEntry.Delete();
                if (stateEntry.State != EntityState.Detached)
                {
                    stateEntry.AcceptChanges();
                }
                if (entityBase != null)
                {
                    // This runs the IsDeleted setter, which may try to clean up dependents. Once
                    // the entry is detached, TryGetObjectStateEntry finds nothing, so that cleanup
                    // is skipped.
                    entityBase.IsDeleted = true;
                }
            }
        }

        /// <summary>
        /// Detaches this entity from its context, as well as all its dependents using
        /// <see cref="RemoveDependentEntitiesFromContext"/>
        /// </summary>
        public void RemoveFromContext()
        {
            if (EntityKey == null)
            {
                return;
            }
            // GetObjectStateEntry throws if the key isn't tracked in this context.
            RemoveFromContext(Context.ObjectStateManager.GetObjectStateEntry(EntityKey));
        }

        /// <summary>
        /// Don't remove this overload because that would lead to the situation where property
        /// changes are reported but just not processed, which was the case previously and led
        /// to weird unreproducible bugs.
        /// </summary>
        /// <param name="property"></param>
        protected override void OnPropertyChanging(string property)
        {
            base.OnPropertyChanging(property);
        }

        /// <summary>
        /// Verfiies that the current thread is allowed to perform database operations
        /// </summary>
        [Conditional("DEBUG")]
        public void VerifyAccess()
        {
            // The Context getter throws on its own when no context is set, so this check never
            // sees null. The method exists only in DEBUG builds.
            if (Context == null)
            {
                throw new InvalidOperationException("Context not set.");
            }
        }

        /// <summary>
        /// Indicates whether this instance can be accessed without the chance of generating
        /// an exception. If this property returns false, don't try to access any other
        /// property on this instance.
        /// </summary>
        public bool IsObjectAlive
        {
            get
            {
                // Detached and Deleted are single bit flags, so one mask tests for both states.
                return EntityKey != null && (EntityState & (EntityState.Detached | EntityState.Deleted)) == 0;
            }
        }

        /// <summary>
        /// Called by <see cref="RemoveDependentEntitiesFromContext"/> to check whether to remove
        /// dependent entities from the context or not. Typically you want to return the
        /// same value as in <see cref="IReferentialIntegritySupport.RemoveDependentEntity"/>.
        /// </summary>
        /// <param name="stateEntry">The object state entry corresponding to this instance
        /// or the passed in state entry if this entity is the root of the deletion.</param>
        /// <returns><c>true</c> if there are no referential integrity issues, that
        /// is, there are no dependent entities.</returns>
        protected virtual bool OnRemovingDependentEntitiesFromContext(ObjectStateEntry stateEntry)
        {
            if (stateEntry == null)
            {
                throw new ArgumentNullException("stateEntry");
            }
            // By default, only the root of the deletion goes on to remove dependents.
            return EntityKey == stateEntry.EntityKey;
        }

        /// <summary>
        /// Called by <see cref="RemoveDependentEntitiesFromContext"/> to detach the dependent entites
        /// of this instance from its context given that the dependents have a reference to this
        /// instance.
        /// </summary>
        /// <param name="stateEntry">The object state entry corresponding to this instance
        /// or the passed in state entry if this entity is the root of the deletion.</param>
        protected virtual void OnRemoveDependentEntitiesFromContext(ObjectStateEntry stateEntry)
        {
            // no implementation, as there are no dependents
        }

        private static PropertyInfo GetPrimaryKeyPropertyInfo(Type type)
        {
            // Libraries on several threads share the cache.
            lock (primaryKeyProperties)
            {
                if (primaryKeyProperties.ContainsKey(type))
                {
                    return primaryKeyProperties[type];
                }
                // First() throws if the type has no property marked as an entity key.
                var pkPropertyInfo = type.GetProperties().Where(
                    pi => pi.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), true).Cast<EdmScalarPropertyAttribute>().Any(a => a.EntityKeyProperty)).First();
                primaryKeyProperties.Add(type, pkPropertyInfo);

                return pkPropertyInfo;
            }
        }

        /// <summary>
        /// Creates a string that uniquely identifies an object based on its type and its primary key
        /// </summary>
        /// <param name="obj">The entity object</param>
        /// <returns>A string in the form (obj.GetType().Name:value_of_pk_property)</returns>
        public static string GetScopeOf(EntityBase obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            var type = obj.GetType();
            // For example, a File with key 42 gives "File:42" if its key property holds 42.
            return type.Name + ":" + GetPrimaryKeyPropertyInfo(type).GetValue(obj, null);
        }
    }
}

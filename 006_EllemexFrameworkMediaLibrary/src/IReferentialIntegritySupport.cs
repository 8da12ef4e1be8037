/*
 * Lets an Entity Framework entity take its dependent entities, found through an ObjectStateEntry,
 * and itself out of the object context.
 */
using System.Data.Objects;

namespace Ellemex.Framework.MediaLibrary
{
    internal interface IReferentialIntegritySupport
    {
        /// <summary>
        /// 将依赖实体从上下文中删除
        /// </summary>
        void RemoveDependentEntitiesFromContext(ObjectStateEntry stateEntry);

        /// <summary>
        /// 将自身从上下文中删除
        /// </summary>
        void RemoveFromContext();
    }
}

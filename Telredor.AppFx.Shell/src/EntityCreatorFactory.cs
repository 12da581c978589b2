using System.Collections.Generic;

namespace Telredor.TT
{
    /// <summary>
    /// Keeps the Biz/Func creator pair of each module ID; a later pair for an ID replaces the
    /// earlier one.
    /// </summary>
    public class EntityCreatorFactory
    {
        public static readonly EntityCreatorFactory Instance = new EntityCreatorFactory();

        private readonly Dictionary<int, EntityCreateors> m_creators = new Dictionary<int, EntityCreateors>();

        public class EntityCreateors
        {
            public IEntityCreator Biz { get; set; }
            public IEntityCreator Func { get; set; }
        }

        public void AddEntityCreator(int moduleID, EntityCreateors creators)
        {
            m_creators[moduleID] = creators;
        }

        /// <summary>
        /// Null for an ID that has no pair.
        /// </summary>
        public EntityCreateors GetEntityCreators(int moduleID)
        {
            EntityCreateors creators;
            m_creators.TryGetValue(moduleID, out creators);
            return creators;
        }
    }
}

// Stand-in for Entity Framework 4's entity classes (System.Data.Objects.DataClasses) and the
// model attributes that the generated entity code carries. An entity notes that it changed, and
// its navigation properties load the related rows from its context through the foreign key
// (lazily, or at once through Include). The relationship and role names that the generated code
// passes are not needed: each entity type has one navigation property per related type.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Data.Objects.DataClasses
{
    internal enum EntityState
    {
        Detached,
        Unchanged,
        Added,
        Deleted,
        Modified
    }

    [Serializable]
    public abstract class StructuralObject
    {
        /// <summary>
        /// Does nothing in this stub, whereas Entity Framework's version raises the
        /// PropertyChanging event and tells the context's change tracker.
        /// </summary>
        protected virtual void ReportPropertyChanging(string property)
        {
        }

        protected virtual void ReportPropertyChanged(string property)
        {
        }

        protected static T SetValidValue<T>(T value)
        {
            return value;
        }

        protected static string SetValidValue(string value, bool isNullable)
        {
            if (value == null && !isNullable)
                throw new ConstraintException("A value is required.");
            return value;
        }
    }

    public interface IEntityWithRelationships
    {
        RelationshipManager RelationshipManager { get; }
    }

    [Serializable]
    public abstract class EntityObject : StructuralObject, IEntityWithRelationships
    {
        [NonSerialized]
        internal ObjectContext Context;
        internal EntityState State;
        [NonSerialized]
        RelationshipManager relationships;

        RelationshipManager IEntityWithRelationships.RelationshipManager
        {
            get { return relationships ?? (relationships = new RelationshipManager(this)); }
        }

        /// <summary>
        /// Only moves an Unchanged entity to Modified and raises no PropertyChanged event, unlike
        /// Entity Framework, which raises it for each reported property.
        /// </summary>
        protected override void ReportPropertyChanged(string property)
        {
            if (State == EntityState.Unchanged)
                State = EntityState.Modified;
        }

        /// <summary>Whether navigation properties may load the related rows now.</summary>
        internal bool CanLoad
        {
            get
            {
                return Context != null && !Context.Disposed && Context.ContextOptions.LazyLoadingEnabled
                    && State != EntityState.Added && State != EntityState.Detached;
            }
        }

        internal IEnumerable<EntityReference> References()
        {
            return relationships == null ? Enumerable.Empty<EntityReference>() : relationships.References();
        }
    }

    public sealed class RelationshipManager
    {
        readonly EntityObject owner;
        readonly Dictionary<Type, RelatedEnd> ends = new Dictionary<Type, RelatedEnd>();

        internal RelationshipManager(EntityObject owner)
        {
            this.owner = owner;
        }

        public EntityReference<TTargetEntity> GetRelatedReference<TTargetEntity>(string relationshipName, string targetRoleName) where TTargetEntity : class
        {
            return (EntityReference<TTargetEntity>)(Find(typeof(TTargetEntity)) ?? Put(typeof(TTargetEntity), new EntityReference<TTargetEntity>()));
        }

        public EntityCollection<TTargetEntity> GetRelatedCollection<TTargetEntity>(string relationshipName, string targetRoleName) where TTargetEntity : class
        {
            return (EntityCollection<TTargetEntity>)(Find(typeof(TTargetEntity)) ?? Put(typeof(TTargetEntity), new EntityCollection<TTargetEntity>()));
        }

        public void InitializeRelatedReference<TTargetEntity>(string relationshipName, string targetRoleName, EntityReference<TTargetEntity> entityReference) where TTargetEntity : class
        {
            Put(typeof(TTargetEntity), entityReference);
        }

        public void InitializeRelatedCollection<TTargetEntity>(string relationshipName, string targetRoleName, EntityCollection<TTargetEntity> entityCollection) where TTargetEntity : class
        {
            Put(typeof(TTargetEntity), entityCollection);
        }

        internal IEnumerable<EntityReference> References()
        {
            lock (ends)
                return ends.Values.OfType<EntityReference>().ToList();
        }

        RelatedEnd Find(Type targetType)
        {
            RelatedEnd end;
            lock (ends)
                ends.TryGetValue(targetType, out end);
            return end;
        }

        RelatedEnd Put(Type targetType, RelatedEnd end)
        {
            end.Owner = owner;
            lock (ends)
                ends[targetType] = end;
            return end;
        }
    }

    public abstract class RelatedEnd
    {
        internal EntityObject Owner;

        internal virtual void Fill(IEnumerable<EntityObject> rows)
        {
        }
    }

    public abstract class EntityReference : RelatedEnd
    {
        /// <summary>The object set through Value; SaveChanges writes its key to the foreign key.</summary>
        internal EntityObject Assigned;
    }

    public sealed class EntityReference<TEntity> : EntityReference where TEntity : class
    {
        public TEntity Value
        {
            get
            {
                // With no assigned object, every read asks the context for the row again, since
                // there is no loaded flag here, unlike Entity Framework, which keeps the loaded
                // entity.
                if (Assigned != null || !Owner.CanLoad)
                    return (TEntity)(object)Assigned;
                return (TEntity)(object)Owner.Context.Principal(Owner, typeof(TEntity));
            }
            set { Assigned = (EntityObject)(object)value; }
        }
    }

    public sealed class EntityCollection<TEntity> : RelatedEnd, IEnumerable<TEntity> where TEntity : class
    {
        readonly List<TEntity> items = new List<TEntity>();
        bool loaded;

        /// <summary>
        /// This stub offers only enumeration, without Add, Remove, Count or Load, and it enumerates
        /// a copy, so changing the collection during a loop does not throw as Entity Framework's
        /// does.
        /// </summary>
        public IEnumerator<TEntity> GetEnumerator()
        {
            if (!loaded && Owner.CanLoad)
                Fill(Owner.Context.Dependents(Owner, typeof(TEntity)));
            return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void Fill(IEnumerable<EntityObject> rows)
        {
            items.Clear();
            items.AddRange(rows.Cast<TEntity>());
            loaded = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EdmEntityTypeAttribute : Attribute
    {
        public string NamespaceName { get; set; }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EdmScalarPropertyAttribute : Attribute
    {
        public bool EntityKeyProperty { get; set; }

        public bool IsNullable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EdmRelationshipNavigationPropertyAttribute : Attribute
    {
        public EdmRelationshipNavigationPropertyAttribute(string relationshipNamespaceName, string relationshipName, string targetRoleName)
        {
        }
    }
}

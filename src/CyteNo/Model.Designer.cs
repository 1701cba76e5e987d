using System;
using System.Data.Objects.DataClasses;

namespace CyteNo
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="TagsModel", Name="statistics")]
    [global::System.Serializable()]
    public sealed class statistics : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new statistics object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        public static statistics Createstatistics(global::System.Int64 id)
        {
            statistics statistics = new statistics();
            statistics.id = id;
            return statistics;
        }
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String From
        {
            get
            {
                return _From;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4653));
                _From = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged(global::App.StringLookup.Get(4653));
            }
        }
        private global::System.String _From;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String To
        {
            get
            {
                return _To;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4662));
                _To = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged(global::App.StringLookup.Get(4662));
            }
        }
        private global::System.String _To;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Byte> OperationType
        {
            get
            {
                return _OperationType;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4667));
                _OperationType = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4667));
            }
        }
        private Nullable<global::System.Byte> _OperationType;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.DateTime> LastEventTime
        {
            get
            {
                return _LastEventTime;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4694));
                _LastEventTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4694));
            }
        }
        private Nullable<global::System.DateTime> _LastEventTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int32> Frequency
        {
            get
            {
                return _Frequency;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4547));
                _Frequency = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4547));
            }
        }
        private Nullable<global::System.Int32> _Frequency;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
        public global::System.Int64 id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    ReportPropertyChanging(global::App.StringLookup.Get(4337));
                    _id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged(global::App.StringLookup.Get(4337));
                }
            }
        }
        private global::System.Int64 _id;

        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="TagsModel", Name="tags")]
    [global::System.Serializable()]
    public sealed class TagRecord : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new tags object.
        /// </summary>
        /// <param name="title">Initial value of the title property.</param>
        /// <param name="id">Initial value of the id property.</param>
        public static TagRecord Createtags(global::System.String title, global::System.Int64 id)
        {
            TagRecord tags = new TagRecord();
            tags.title = title;
            tags.id = id;
            return tags;
        }
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String title
        {
            get
            {
                return _title;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4721));
                _title = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged(global::App.StringLookup.Get(4721));
            }
        }
        private global::System.String _title;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Byte> colorr
        {
            get
            {
                return _colorr;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4732));
                _colorr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4732));
            }
        }
        private Nullable<global::System.Byte> _colorr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Byte> colorg
        {
            get
            {
                return _colorg;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4745));
                _colorg = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4745));
            }
        }
        private Nullable<global::System.Byte> _colorg;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Byte> colorb
        {
            get
            {
                return _colorb;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4758));
                _colorb = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4758));
            }
        }
        private Nullable<global::System.Byte> _colorb;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int64> nexttagid
        {
            get
            {
                return _nexttagid;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4771));
                _nexttagid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4771));
            }
        }
        private Nullable<global::System.Int64> _nexttagid;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int64> highertagid
        {
            get
            {
                return _highertagid;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4790));
                _highertagid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4790));
            }
        }
        private Nullable<global::System.Int64> _highertagid;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
        public global::System.Int64 id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    ReportPropertyChanging(global::App.StringLookup.Get(4337));
                    _id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged(global::App.StringLookup.Get(4337));
                }
            }
        }
        private global::System.Int64 _id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int64> index
        {
            get
            {
                return _index;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4813));
                _index = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4813));
            }
        }
        private Nullable<global::System.Int64> _index;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Boolean> reminder
        {
            get
            {
                return _reminder;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4824));
                _reminder = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4824));
            }
        }
        private Nullable<global::System.Boolean> _reminder;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Boolean> snooze
        {
            get
            {
                return _snooze;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4841));
                _snooze = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4841));
            }
        }
        private Nullable<global::System.Boolean> _snooze;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Byte> tagperiod
        {
            get
            {
                return _tagperiod;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4854));
                _tagperiod = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4854));
            }
        }
        private Nullable<global::System.Byte> _tagperiod;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int32> periodvalue
        {
            get
            {
                return _periodvalue;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4873));
                _periodvalue = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4873));
            }
        }
        private Nullable<global::System.Int32> _periodvalue;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Boolean> autotagonevent
        {
            get
            {
                return _autotagonevent;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4896));
                _autotagonevent = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4896));
            }
        }
        private Nullable<global::System.Boolean> _autotagonevent;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int64> minThreshold
        {
            get
            {
                return _minThreshold;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4925));
                _minThreshold = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4925));
            }
        }
        private Nullable<global::System.Int64> _minThreshold;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.Nullable<global::System.Int64> maxThreshold
        {
            get
            {
                return _maxThreshold;
            }
            set
            {
                ReportPropertyChanging(global::App.StringLookup.Get(4950));
                _maxThreshold = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(global::App.StringLookup.Get(4950));
            }
        }
        private Nullable<global::System.Int64> _maxThreshold;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("TagsModel", "tag_join", "data")]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<data> data
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<data>(global::App.StringLookup.Get(4607), global::App.StringLookup.Get(4176));
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<data>(global::App.StringLookup.Get(4607), global::App.StringLookup.Get(4176), value);
                }
            }
        }

        #endregion

    }

}

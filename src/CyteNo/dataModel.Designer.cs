namespace CyteNo
{
    using System;
    using System.ComponentModel;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [EdmEntityTypeAttribute(NamespaceName="TagsModel", Name="CriticalTimes")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public sealed class CriticalTimes : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new CriticalTimes object.
        /// </summary>
        /// <param name="id">Initial value of the id property.</param>
        public static CriticalTimes CreateCriticalTimes(global::System.Int64 id)
        {
            CriticalTimes criticalTimes = new CriticalTimes();
            criticalTimes.id = id;
            return criticalTimes;
        }

        #endregion
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    ReportPropertyChanging("id");
                    _id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("id");
                }
            }
        }
        private global::System.Int64 _id;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> eventtime
        {
            get
            {
                return _eventtime;
            }
            set
            {
                ReportPropertyChanging("eventtime");
                _eventtime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("eventtime");
            }
        }
        private Nullable<global::System.DateTime> _eventtime;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int64> dataid
        {
            get
            {
                return _dataid;
            }
            set
            {
                ReportPropertyChanging("dataid");
                _dataid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("dataid");
            }
        }
        private Nullable<global::System.Int64> _dataid;

        #endregion
        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TagsModel", "eventtimes", "data")]
        public data DataItem
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<data>("TagsModel.eventtimes", "data").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<data>("TagsModel.eventtimes", "data").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<data> data_1Reference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<data>("TagsModel.eventtimes", "data");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<data>("TagsModel.eventtimes", "data", value);
                }
            }
        }

        #endregion
    }
    
    [EdmEntityTypeAttribute(NamespaceName="TagsModel", Name="CustomOrder")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public sealed class CustomOrder : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new CustomOrder object.
        /// </summary>
        /// <param name="collectionid">Initial value of the collectionid property.</param>
        /// <param name="fileid">Initial value of the fileid property.</param>
        /// <param name="id">Initial value of the id property.</param>
        /// <param name="order">Initial value of the order property.</param>
        public static CustomOrder CreateCustomOrder(global::System.Int64 collectionid, global::System.Int64 fileid, global::System.Int64 id, global::System.Int64 order)
        {
            CustomOrder customOrder = new CustomOrder();
            customOrder.collectionid = collectionid;
            customOrder.fileid = fileid;
            customOrder.id = id;
            customOrder.order = order;
            return customOrder;
        }

        #endregion
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 collectionid
        {
            get
            {
                return _collectionid;
            }
            set
            {
                ReportPropertyChanging("collectionid");
                _collectionid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("collectionid");
            }
        }
        private global::System.Int64 _collectionid;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 fileid
        {
            get
            {
                return _fileid;
            }
            set
            {
                ReportPropertyChanging("fileid");
                _fileid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("fileid");
            }
        }
        private global::System.Int64 _fileid;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    ReportPropertyChanging("id");
                    _id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("id");
                }
            }
        }
        private global::System.Int64 _id;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 order
        {
            get
            {
                return _order;
            }
            set
            {
                ReportPropertyChanging("order");
                _order = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("order");
            }
        }
        private global::System.Int64 _order;

        #endregion
        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TagsModel", "FilesConnection", "files")]
        public files files
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<files>("TagsModel.FilesConnection", "files").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<files>("TagsModel.FilesConnection", "files").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<files> filesReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<files>("TagsModel.FilesConnection", "files");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<files>("TagsModel.FilesConnection", "files", value);
                }
            }
        }

        #endregion
    }
    
    [EdmEntityTypeAttribute(NamespaceName="TagsModel", Name="data")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public sealed class data : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new data object.
        /// </summary>
        /// <param name="fileid">Initial value of the fileid property.</param>
        /// <param name="tagid">Initial value of the tagid property.</param>
        /// <param name="id">Initial value of the id property.</param>
        public static data Createdata(global::System.Int64 fileid, global::System.Int64 tagid, global::System.Int64 id)
        {
            data data = new data();
            data.fileid = fileid;
            data.tagid = tagid;
            data.id = id;
            return data;
        }

        #endregion
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 fileid
        {
            get
            {
                return _fileid;
            }
            set
            {
                ReportPropertyChanging("fileid");
                _fileid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("fileid");
            }
        }
        private global::System.Int64 _fileid;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 tagid
        {
            get
            {
                return _tagid;
            }
            set
            {
                ReportPropertyChanging("tagid");
                _tagid = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("tagid");
            }
        }
        private global::System.Int64 _tagid;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    ReportPropertyChanging("id");
                    _id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("id");
                }
            }
        }
        private global::System.Int64 _id;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastAccess
        {
            get
            {
                return _LastAccess;
            }
            set
            {
                ReportPropertyChanging("LastAccess");
                _LastAccess = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastAccess");
            }
        }
        private Nullable<global::System.DateTime> _LastAccess;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Frequency
        {
            get
            {
                return _Frequency;
            }
            set
            {
                ReportPropertyChanging("Frequency");
                _Frequency = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Frequency");
            }
        }
        private Nullable<global::System.Int32> _Frequency;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 DataID
        {
            get
            {
                return _DataID;
            }
            set
            {
                ReportPropertyChanging("DataID");
                _DataID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DataID");
            }
        }
        private global::System.Int64 _DataID;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Extension
        {
            get
            {
                return _Extension;
            }
            set
            {
                ReportPropertyChanging("Extension");
                _Extension = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Extension");
            }
        }
        private global::System.String _Extension;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean Template
        {
            get
            {
                return _Template;
            }
            set
            {
                ReportPropertyChanging("Template");
                _Template = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Template");
            }
        }
        private global::System.Boolean _Template;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsReminder
        {
            get
            {
                return _IsReminder;
            }
            set
            {
                ReportPropertyChanging("IsReminder");
                _IsReminder = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsReminder");
            }
        }
        private global::System.Boolean _IsReminder;

        #endregion
        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TagsModel", "files_join", "files")]
        public files files
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<files>("TagsModel.files_join", "files").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<files>("TagsModel.files_join", "files").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<files> filesReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<files>("TagsModel.files_join", "files");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<files>("TagsModel.files_join", "files", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TagsModel", "tag_join", "tags")]
        public TagRecord tags
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TagRecord>("TagsModel.tag_join", "tags").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TagRecord>("TagsModel.tag_join", "tags").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<TagRecord> tagsReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TagRecord>("TagsModel.tag_join", "tags");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TagRecord>("TagsModel.tag_join", "tags", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TagsModel", "eventtimes", "CriticalTimes")]
        public EntityCollection<CriticalTimes> CriticalTimesEntries
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CriticalTimes>("TagsModel.eventtimes", "CriticalTimes");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CriticalTimes>("TagsModel.eventtimes", "CriticalTimes", value);
                }
            }
        }

        #endregion
    }
    
    [EdmEntityTypeAttribute(NamespaceName="TagsModel", Name="files")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public sealed class files : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new files object.
        /// </summary>
        /// <param name="path">Initial value of the path property.</param>
        /// <param name="id">Initial value of the id property.</param>
        public static files Createfiles(global::System.String path, global::System.Int64 id)
        {
            files files = new files();
            files.path = path;
            files.id = id;
            return files;
        }

        #endregion
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String path
        {
            get
            {
                return _path;
            }
            set
            {
                ReportPropertyChanging("path");
                _path = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("path");
            }
        }
        private global::System.String _path;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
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
                    ReportPropertyChanging("id");
                    _id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("id");
                }
            }
        }
        private global::System.Int64 _id;

        #endregion
        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TagsModel", "files_join", "data")]
        public EntityCollection<data> data
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<data>("TagsModel.files_join", "data");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<data>("TagsModel.files_join", "data", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("TagsModel", "FilesConnection", "CustomOrder")]
        public EntityCollection<CustomOrder> CustomOrder
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CustomOrder>("TagsModel.FilesConnection", "CustomOrder");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CustomOrder>("TagsModel.FilesConnection", "CustomOrder", value);
                }
            }
        }

        #endregion
    }
}

// Stand-in for the CRM host's SDK (Act.Framework and Act.Shared.Collections), which can't be had
// here: a plain in-memory database with only the types and members that the plug-in calls, and the
// few that a host needs to fill it. It is not the real SDK.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Entities;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Roles;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.Shared.Collections;

namespace Act.Shared.Collections
{
    public class SortCriteria
    {
    }
}

namespace Act.Framework
{
    public class ActFramework
    {
        public ActFramework(string workgroupFolder)
        {
            Contacts = new ContactManager();
            Companies = new CompanyManager(Contacts);
            Lookups = new LookupManager(Companies);
            SupplementalFileManager = new SupplementalFileManager(workgroupFolder);
            Fields = new FieldManager(this);
        }

        /// <summary>The user logged on; the host sets it.</summary>
        public User CurrentUser { get; set; }
        public RoleManager Roles { get; } = new RoleManager();
        public UserManager Users { get; } = new UserManager();
        public ContactManager Contacts { get; }
        public CompanyManager Companies { get; }
        public CustomEntityManager CustomEntities { get; } = new CustomEntityManager();
        public LookupManager Lookups { get; }
        public SupplementalFileManager SupplementalFileManager { get; }
        public DatabaseManager Database { get; } = new DatabaseManager();
        public FieldManager Fields { get; }
    }

    public interface IFilterCriteria
    {
        bool Matches(Entity entity);
    }

    public class ComparisonFilterCriteria : IFilterCriteria
    {
        public enum Operation { Equals }

        private readonly MutableEntityFieldDescriptor field;
        private readonly object value;

        public ComparisonFilterCriteria(MutableEntityFieldDescriptor field, Operation operation, object value)
        {
            this.field = field;
            this.value = value;
        }

        public bool Matches(Entity entity)
        {
            return Equals(field.GetValue(entity), value);
        }
    }
}

namespace Act.Framework.Entities
{
    public abstract class Entity
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>The table that Update stores a new record in.</summary>
        internal IList Table;

        public Guid ID { get; } = Guid.NewGuid();
        public Guid RecordManagerID { get; private set; }

        public void SetRecordManager(User user)
        {
            RecordManagerID = user.ID;
        }

        public void Update()
        {
            if (!Table.Contains(this))
                Table.Add(this);
        }
    }
}

namespace Act.Framework.MutableEntities
{
    public abstract class MutableEntityFieldDescriptor
    {
        protected MutableEntityFieldDescriptor(string displayName, FieldDataType type)
        {
            DisplayName = displayName;
            ACTFieldType = type;
        }

        public string DisplayName { get; }
        public FieldDataType ACTFieldType { get; }

        public object GetValue(Entity entity)
        {
            object value;
            return entity.Values.TryGetValue(DisplayName, out value) ? value : null;
        }

        public void SetValue(Entity entity, object value)
        {
            entity.Values[DisplayName] = value;
        }
    }
}

namespace Act.Framework.Contacts
{
    public class Contact : Entity
    {
        public string FullName { get; set; }
        /// <summary>The company name typed on the contact, linked or not.</summary>
        public string Company { get; set; }
        public Guid CompanyID { get; private set; }

        public void SetCompanyLink(Company company)
        {
            CompanyID = company.ID;
            Company = company.Name;
        }

        public override string ToString()
        {
            return FullName;
        }
    }

    public class ContactList : List<Contact>
    {
        public ContactList() { }
        public ContactList(IEnumerable<Contact> contacts) : base(contacts) { }
    }

    public class ContactFieldDescriptor : MutableEntityFieldDescriptor
    {
        public ContactFieldDescriptor(string displayName, FieldDataType type) : base(displayName, type) { }
    }

    /// <summary>One linked pair: a company field whose value its contacts share.</summary>
    public class CompanyContactMapItem
    {
        public string ContactFieldName { get; set; }
        public string CompanyFieldName { get; set; }
    }

    public class ContactManager
    {
        internal readonly List<Contact> All = new List<Contact>();
        internal readonly List<ContactFieldDescriptor> FieldDescriptors = new List<ContactFieldDescriptor>();

        /// <summary>The database's linked fields; the host fills it.</summary>
        public List<CompanyContactMapItem> LinkedFields { get; } = new List<CompanyContactMapItem>();

        public Contact CreateContact()
        {
            return new Contact { Table = All };
        }

        public ContactList GetContactAsContactList(Contact contact)
        {
            return new ContactList { contact };
        }

        public object GetLinkedCompanyContactFieldsMap()
        {
            return LinkedFields.ToArray();
        }

        public ContactFieldDescriptor[] GetContactFieldDescriptors()
        {
            return FieldDescriptors.ToArray();
        }

        public ContactList GetContacts(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            return new ContactList(All.Where(c => filters.All(f => f.Matches(c))));
        }
    }
}

namespace Act.Framework.Companies
{
    public class Company : Entity
    {
        private readonly ContactManager contacts;

        internal Company(ContactManager contacts)
        {
            this.contacts = contacts;
        }

        /// <summary>Kept in the company's name field.</summary>
        public string Name
        {
            get { return (string)CompanyManager.NameField.GetValue(this); }
            set { CompanyManager.NameField.SetValue(this, value); }
        }

        public ContactList GetContacts(SortCriteria[] sort)
        {
            return new ContactList(contacts.All.Where(c => c.CompanyID == ID));
        }
    }

    public class CompanyList : List<Company>
    {
        public CompanyList() { }
        public CompanyList(IEnumerable<Company> companies) : base(companies) { }
    }

    public class CompanyFieldDescriptor : MutableEntityFieldDescriptor
    {
        public CompanyFieldDescriptor(string displayName, FieldDataType type) : base(displayName, type) { }
    }

    public class CompanyManager
    {
        internal static readonly CompanyFieldDescriptor NameField = new CompanyFieldDescriptor("Company", FieldDataType.Character);
        internal readonly List<Company> All = new List<Company>();
        internal readonly List<CompanyFieldDescriptor> FieldDescriptors = new List<CompanyFieldDescriptor> { NameField };
        private readonly ContactManager contacts;

        internal CompanyManager(ContactManager contacts)
        {
            this.contacts = contacts;
        }

        public Company CreateCompany()
        {
            return new Company(contacts) { Table = All };
        }

        public CompanyList GetCompaniesByID(SortCriteria[] sort, Guid[] ids)
        {
            return new CompanyList(All.Where(c => ids.Contains(c.ID)));
        }

        public CompanyList GetCompanyAsCompanyList(Company company)
        {
            return new CompanyList { company };
        }

        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors()
        {
            return FieldDescriptors.ToArray();
        }

        /// <summary>Each field here has one name, so both kinds of name find the same field.</summary>
        public CompanyFieldDescriptor GetCompanyFieldDescriptor(string name, bool realName)
        {
            return FieldDescriptors.FirstOrDefault(f => f.DisplayName == name);
        }
    }
}

namespace Act.Framework.CustomEntities
{
    /// <summary>A custom sub-entity table.</summary>
    public class CustomEntityDescriptor
    {
        internal readonly List<CustomSubEntity> Records = new List<CustomSubEntity>();

        internal CustomEntityDescriptor(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>A new record of this table, stored on Update.</summary>
        public CustomSubEntity CreateRecord()
        {
            return new CustomSubEntity { Table = Records };
        }
    }

    public class CustomSubEntity : Entity
    {
        public ContactList Contacts { get; private set; } = new ContactList();
        public CompanyList Companies { get; private set; } = new CompanyList();

        public void SetContacts(ContactList contacts)
        {
            Contacts = contacts;
        }

        public void SetCompanies(CompanyList companies)
        {
            Companies = companies;
        }
    }

    public class CustomEntityList<T> : List<T> where T : CustomSubEntity
    {
        public CustomEntityList(IEnumerable<T> records) : base(records) { }
    }

    public class SubEntityManager<T> where T : CustomSubEntity
    {
        private readonly CustomEntityDescriptor table;

        internal SubEntityManager(CustomEntityDescriptor table)
        {
            this.table = table;
        }

        public CustomEntityList<T> GetCustomSubEntities(Contact contact, SortCriteria[] sort)
        {
            return new CustomEntityList<T>(table.Records.OfType<T>().Where(r => r.Contacts.Contains(contact)));
        }
    }

    public class CustomEntityManager
    {
        private readonly List<CustomEntityDescriptor> tables = new List<CustomEntityDescriptor>();

        /// <summary>Adds a table to the database.</summary>
        public CustomEntityDescriptor CreateSubEntity(string name)
        {
            CustomEntityDescriptor table = new CustomEntityDescriptor(name);
            tables.Add(table);
            return table;
        }

        public CustomEntityDescriptor[] GetCustomSubEntities()
        {
            return tables.ToArray();
        }

        public SubEntityManager<T> GetSubEntityManager<T>(CustomEntityDescriptor table) where T : CustomSubEntity
        {
            return new SubEntityManager<T>(table);
        }
    }
}

namespace Act.Framework.Users
{
    public class User
    {
        public User(string name, Role role)
        {
            Name = name;
            Role = role;
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Name { get; }
        public Role Role { get; }
    }

    public class UserList : List<User>
    {
    }

    public class UserManager
    {
        public UserList Users { get; } = new UserList();
    }
}

namespace Act.Framework.Roles
{
    public class Role
    {
        public Guid RoleID { get; } = Guid.NewGuid();
    }

    public class RoleManager
    {
        public Role Role_Administrator { get; } = new Role();
        public Role Role_Manager { get; } = new Role();
    }
}

namespace Act.Framework.Lookups
{
    public enum LogicalOperator { None }

    public enum OperatorEnum { Equal }

    public class CriteriaColumn
    {
        internal readonly MutableEntityFieldDescriptor Field;

        internal CriteriaColumn(MutableEntityFieldDescriptor field)
        {
            Field = field;
        }
    }

    public class Criteria
    {
        internal readonly CriteriaColumn Column;
        internal readonly object Value;

        public Criteria(LogicalOperator logicalOperator, byte openParens, byte closeParens, CriteriaColumn column, OperatorEnum operatorEnum, object value)
        {
            Column = column;
            Value = value;
        }
    }

    public class CompanyLookup
    {
        private readonly CompanyList companies;

        internal CompanyLookup(CompanyList companies)
        {
            this.companies = companies;
        }

        public CompanyList GetCompanies(SortCriteria[] sort)
        {
            return companies;
        }
    }

    public class LookupManager
    {
        private readonly CompanyManager companies;

        internal LookupManager(CompanyManager companies)
        {
            this.companies = companies;
        }

        public object GetCriteriaColumn(MutableEntityFieldDescriptor field)
        {
            return new CriteriaColumn(field);
        }

        /// <summary>Companies whose fields equal every criterion's value.</summary>
        public CompanyLookup LookupCompaniesReplace(Criteria[] criteria)
        {
            return new CompanyLookup(new CompanyList(companies.All.Where(c => criteria.All(x => Equals(x.Column.Field.GetValue(c), x.Value)))));
        }
    }
}

namespace Act.Framework.SupplementalFiles
{
    public enum SupplementalType { Plugin }

    public class SupplementalFileManager
    {
        internal SupplementalFileManager(string workgroupFolder)
        {
            Workgroup = new SupplementalLocation(workgroupFolder);
        }

        public SupplementalLocation Workgroup { get; }
    }

    public class SupplementalLocation
    {
        private readonly string root;

        internal SupplementalLocation(string root)
        {
            this.root = root;
        }

        /// <summary>The folder of one type of supplemental file, created when asked.</summary>
        public string GetTypePath(SupplementalType type, bool create)
        {
            string path = Path.Combine(root, type.ToString());
            if (create)
                Directory.CreateDirectory(path);
            return path;
        }
    }
}

namespace Act.Framework.Database
{
    public enum FieldDataType
    {
        AnnualEvent, Character, Currency, Date, DateTime, Decimal, Email, InitialCaps,
        Lowercase, Memo, Number, Phone, Time, Uppercase, URL, YesNo
    }

    public enum DatabaseLockReason { SchemaChange }

    public enum RecordType { Contact, Company }

    public enum FieldProperty { Length }

    public class LengthAttribute
    {
        public LengthAttribute(int length)
        {
            Length = length;
        }

        public int Length { get; }
    }

    /// <summary>A field to add to the database.</summary>
    public class FieldDescriptor
    {
        public FieldDescriptor(string displayName, RecordType recordType, FieldDataType type)
        {
            DisplayName = displayName;
            RecordType = recordType;
            Type = type;
        }

        public string DisplayName { get; }
        public RecordType RecordType { get; }
        public FieldDataType Type { get; }
        public Dictionary<FieldProperty, object> Attributes { get; } = new Dictionary<FieldProperty, object>();
    }

    public class DatabaseManager
    {
        public bool IsLocked { get; private set; }

        public void LockDatabase(DatabaseLockReason reason)
        {
            if (IsLocked)
                throw new InvalidOperationException("The database is locked already.");
            IsLocked = true;
        }

        public void UnlockDatabase()
        {
            if (!IsLocked)
                throw new InvalidOperationException("The database is not locked.");
            IsLocked = false;
        }
    }

    public class FieldManager
    {
        private readonly ActFramework framework;

        internal FieldManager(ActFramework framework)
        {
            this.framework = framework;
        }

        /// <summary>Adds the field; a schema change needs the database locked.</summary>
        public void Save(FieldDescriptor field)
        {
            if (!framework.Database.IsLocked)
                throw new InvalidOperationException("Lock the database before changing its schema.");
            if (field.RecordType == RecordType.Contact)
                framework.Contacts.FieldDescriptors.Add(new ContactFieldDescriptor(field.DisplayName, field.Type));
            else
                framework.Companies.FieldDescriptors.Add(new CompanyFieldDescriptor(field.DisplayName, field.Type));
        }
    }
}

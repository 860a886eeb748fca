/*
 * Pairs a contact field with a company field, each held both as a name and as an Act
 * MutableEntityFieldDescriptor. The four values are independent settable properties with no
 * checks, so a name and its descriptor can disagree unless the caller keeps them in step.
 */
using Act.Framework.MutableEntities;

namespace PrimaryContactTool.ActPlugin
{
    public class LinkedFieldObject
    {
        private string contactFieldName;
        private string companyFieldName;
        private MutableEntityFieldDescriptor contactFD;
        private MutableEntityFieldDescriptor companyFD;

        public string ContactFieldName
        {
            get
            {
                return this.contactFieldName;
            }
            set
            {
                contactFieldName = value;
            }
        }


        public string CompanyFieldName
        {
            get
            {
                return this.companyFieldName;
            }
            set
            {
                companyFieldName = value;
            }
        }


        public MutableEntityFieldDescriptor ContactFD
        {
            get
            {
                return this.contactFD;
            }
            set
            {
                contactFD = value;
            }
        }

        public MutableEntityFieldDescriptor CompanyFD
        {
            get
            {
                return this.companyFD;
            }
            set
            {
                companyFD = value;
            }
        }


        /// <summary>
        /// The text is only the contact field name, or null if it was never set; the company side
        /// never shows.
        /// </summary>
        public override string ToString()
        {
            return this.contactFieldName;
        }
    }

}

using System;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Users;
using PrimaryContactTool.ActPlugin;
using Xunit;

namespace PrimaryContactTool.Tests
{
    /// <summary>
    /// The rules that Set Primary's DoJob rests on, with no settings saved.
    /// </summary>
    public class DoJobRuleTests
    {
        private static Host NewHost()
        {
            Host host = new Host();
            host.Call("EnsurePrimaryField");
            return host;
        }

        [Fact]
        public void SubRecordsPointAtTheContactOnlyWhenAskedAndRecordManagersStay()
        {
            using (Host host = NewHost())
            {
                Company acme = host.Company("Acme");
                Contact primary = host.Contact("Pia", acme);
                Contact other = host.Contact("Ole", acme);
                primary.SetRecordManager(host.User(host.App.ActFramework.Roles.Role_Manager));
                CustomSubEntity order = host.App.ActFramework.CustomEntities.CreateSubEntity("Orders").CreateRecord();
                order.SetContacts(new ContactList { other });
                order.Update();

                host.Call("DoJob", primary, false);
                Assert.Equal(new[] { other }, order.Contacts);
                Assert.Equal(new[] { acme }, order.Companies);
                Assert.Equal(Guid.Empty, other.RecordManagerID);
                Assert.Equal(Guid.Empty, acme.RecordManagerID);
                Assert.Equal(new object[] { true, false }, new[] { primary, other }.Select(c => host.Value(c, Common.PrimaryField)));

                host.Call("DoJob", primary, true);
                Assert.Equal(new[] { primary }, order.Contacts);
            }
        }

        [Fact]
        public void LinkedFieldsGoToTheCompanyThenToEveryContactConvertedByFieldType()
        {
            using (Host host = NewHost())
            {
                var links = new[]
                {
                    Tuple.Create("Staff", FieldDataType.Character, FieldDataType.Number),
                    Tuple.Create("Member", FieldDataType.Character, FieldDataType.YesNo),
                    Tuple.Create("Since", FieldDataType.Date, FieldDataType.Date),
                    Tuple.Create("Budget", FieldDataType.Currency, FieldDataType.Currency),
                    Tuple.Create("Fax", FieldDataType.Phone, FieldDataType.Phone),
                    Tuple.Create("Rank", FieldDataType.Character, FieldDataType.Number),
                };
                foreach (var link in links)
                {
                    host.AddField(RecordType.Contact, link.Item1, link.Item2);
                    host.AddField(RecordType.Company, link.Item1, link.Item3);
                    host.App.ActFramework.Contacts.LinkedFields.Add(new CompanyContactMapItem { ContactFieldName = link.Item1, CompanyFieldName = link.Item1 });
                }
                Company acme = host.Company("Acme");
                host.SetValue(acme, "Rank", 5);
                Contact primary = host.Contact("Pia", acme);
                Contact other = host.Contact("Ole", acme);
                DateTime since = new DateTime(2020, 5, 17);
                host.SetValue(primary, "Staff", "42");
                host.SetValue(primary, "Member", "yes");
                host.SetValue(primary, "Since", since);
                host.SetValue(primary, "Budget", 12.5m);
                host.SetValue(primary, "Rank", " ");

                host.Call("DoJob", primary, false);
                string[] names = links.Select(l => l.Item1).ToArray();
                Assert.Equal(new object[] { 42, true, since, 12.5m, "", null }, names.Select(n => host.Value(acme, n)));
                Assert.Equal(new object[] { "42", "True", since, 12.5m, "", "" }, names.Select(n => host.Value(other, n)));
            }
        }

        [Fact]
        public void TheCompanyIsFoundByNameOrCreatedAndAContactWithoutOneStaysUnflagged()
        {
            using (Host host = NewHost())
            {
                Company gamma = host.Company("Gamma");
                Contact byName = host.Contact("Gus", null, "Gamma");
                host.Call("DoJob", byName, false);
                Assert.Equal(gamma.ID, byName.CompanyID);
                Assert.Equal(true, host.Value(byName, Common.PrimaryField));

                Contact newCompany = host.Contact("Dan", null, "Delta");
                host.Call("DoJob", newCompany, false);
                Company delta = Assert.Single(host.App.ActFramework.Companies.GetCompaniesByID(null, new[] { newCompany.CompanyID }));
                Assert.Equal("Delta", delta.Name);

                Contact none = host.Contact("Nia", null);
                Exception error = Assert.Throws<Exception>(() => host.Call("DoJob", none, false));
                Assert.Equal(UiLabels.NoCompanyError + "Nia" + UiLabels.NoCompanyError2, error.Message);
                Assert.Null(host.Value(none, Common.PrimaryField));
            }
        }
    }
}

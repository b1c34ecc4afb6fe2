// Stand-in for the Dynamics CRM organization service, not CRM itself: records kept in memory,
// with only the calls that the plug-in makes.
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmHost;

public class InMemoryOrganizationService : IOrganizationService
{
    readonly Dictionary<(string LogicalName, Guid Id), Entity> records = new();

    public Guid Create(Entity entity)
    {
        var id = entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id;
        var record = Copy(entity, new ColumnSet(true));
        record.Id = id;
        record[entity.LogicalName + "id"] = id;
        records[(entity.LogicalName, id)] = record;
        return id;
    }

    public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) => Copy(records[(entityName, id)], columnSet);

    public void Update(Entity entity)
    {
        var record = records[(entity.LogicalName, entity.Id)];
        foreach (var attribute in entity.Attributes)
        {
            record[attribute.Key] = attribute.Value;
        }
    }

    // Only a QueryExpression whose Criteria are Equal conditions; values compare as text,
    // ignoring case, so a Guid matches its string.
    public EntityCollection RetrieveMultiple(QueryBase query)
    {
        var expression = (QueryExpression)query;
        return new EntityCollection(records.Values
            .Where(r => r.LogicalName == expression.EntityName && expression.Criteria.Conditions.All(c =>
                c.Operator == ConditionOperator.Equal && r.Attributes.TryGetValue(c.AttributeName, out var value) &&
                string.Equals(Convert.ToString(value), Convert.ToString(c.Values[0]), StringComparison.OrdinalIgnoreCase)))
            .Select(r => Copy(r, expression.ColumnSet))
            .ToList());
    }

    /// <summary>
    /// Delete throws NotSupportedException in this stub, unlike the real organization service,
    /// which removes the record; Execute, Associate and Disassociate below throw the same way
    /// instead of doing their work.
    /// </summary>
    public void Delete(string entityName, Guid id) => throw new NotSupportedException();

    public OrganizationResponse Execute(OrganizationRequest request) => throw new NotSupportedException();

    public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => throw new NotSupportedException();

    public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => throw new NotSupportedException();

    static Entity Copy(Entity record, ColumnSet columnSet)
    {
        var copy = new Entity(record.LogicalName, record.Id);
        foreach (var attribute in record.Attributes.Where(a => columnSet.AllColumns || columnSet.Columns.Contains(a.Key)))
        {
            copy[attribute.Key] = attribute.Value;
        }
        return copy;
    }
}

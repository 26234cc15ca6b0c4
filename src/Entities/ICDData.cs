/*
 * Entity type that adds only a Description text to the BaseEntity members.
 */
namespace DordaTec.Common.Entities
{
    public class ICDData : BaseEntity
    {
        public string Description { get; set; }

    }
}

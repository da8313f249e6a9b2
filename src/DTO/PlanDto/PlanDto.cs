/*
 * Reads plans with id, name, price and type, and updates only a plan's price by id.
 */
namespace e_signature_dotnet.src.DTO.PlanDto
{
    public class GetPlanDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string Type { get; set; }
    }

    public class UpdatePlanDto
    {
        public int Id { get; set; }
        public decimal Price { get; set; }
    }
}

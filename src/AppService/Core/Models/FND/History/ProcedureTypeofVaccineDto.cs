namespace AppService.Core.Models.FND.History
{
    public class ProcedureTypeofVaccineDto
    {
    }
}

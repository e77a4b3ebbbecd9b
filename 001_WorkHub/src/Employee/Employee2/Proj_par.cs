namespace Work_Hub.Employee.Employee2
{
    /// <summary>مفتاح عقد محذوف كما يطابقه محرك المزامنة (contract_code) مع رقم الصف.</summary>
    public sealed record Proj_par<TCode, TId>(TCode contract_code, TId Id);
}

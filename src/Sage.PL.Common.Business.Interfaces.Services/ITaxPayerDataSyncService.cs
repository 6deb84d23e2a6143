namespace Sage.PL.Common.Business.Interfaces.Services
{
    /// <summary>Fills a DTO from the GUS or KAS register by a NIP, REGON or KRS; false when the register has nothing.</summary>
    public interface ITaxPayerDataSyncService<TDto>
    {
        bool DataSync(TDto dto, string key);
        bool DataSyncByNip(TDto dto, string key);
        bool DataSyncByKrs(TDto dto, string key);
        bool DataSyncByRegon(TDto dto, string key);
    }
}

/*
 * Declares the app's AutoMapper maps between stored entities, sync response types and in-memory
 * models, each made two-way with ReverseMap. ConfigInfo and SessionInfo do their mapping through
 * the static Mapper.
 */
using AutoMapper;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;

namespace BralaVik
{
    public static class AutoMapperConfig
    {
        /// <summary>
        /// Mapper is not built from Config here. It must be assigned before ConfigInfo.ReadFromDb
        /// or SessionInfo.LoadAccountInfos run, since both call it directly.
        /// </summary>
        public static IMapper Mapper { get; set; }

        public static readonly MapperConfiguration Config = new MapperConfiguration(cfg =>
        {
            // Static (extension) methods are no mapping sources; on newer runtimes their generic
            // constraints make the configuration throw.
            cfg.ShouldMapMethod = m => !m.IsStatic;
            cfg.CreateMap<Account, AccountInfo>().ReverseMap();
            cfg.CreateMap<AccountInfo, PropertyInfo>().ReverseMap();
            cfg.CreateMap<PropertyInfo, AccountProperty>().ReverseMap();
            cfg.CreateMap<DataSyncMilaTro, MilaTro>().ReverseMap();
            cfg.CreateMap<Plan, BralaVik.Models.BralaVik>().ReverseMap();
            cfg.CreateMap<DataSyncNotification, Data.Models.Notification>().ReverseMap();
        });
    }
}

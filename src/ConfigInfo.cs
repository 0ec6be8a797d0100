/*
 * Keeps the app's configuration in static memory: payment fees and limits, FAQs, tips, energy
 * tips, host APIs, URLs, help messages and plans. ReadFromDb reloads all of it from the local
 * repositories, and the lookup methods read help messages and URLs from whatever was last loaded.
 * Every method takes ConfigInfoLock, so a lookup never sees a half-finished reload. Lookups that
 * call each other take the same lock again on one thread, which a C# lock permits. Until
 * ReadFromDb has run, MessageList and Urls are null and lookups return null.
 */
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Authentication;

namespace BralaVik
{
    public static class ConfigInfo
    {
        /// <summary>
        /// Guards every static member here and is held across the whole of ReadFromDb, so readers
        /// wait for a complete reload.
        /// </summary>
        public static object ConfigInfoLock = new object();

        /// <summary>
        /// The three observable collections are get-only and are cleared and refilled in place, so
        /// anything holding or bound to them sees the new items without subscribing again.
        /// </summary>
        public static ObservableCollection<Faq> Faqs { get; } = new ObservableCollection<Faq>();
        public static ObservableCollection<Tip> Tips { get; } = new ObservableCollection<Tip>();
        public static ObservableCollection<EnergyTip> EnergyTips { get; } = new ObservableCollection<EnergyTip>();
        public static List<HostApi> Apis { get; set; }
        public static List<HostUrl> Urls { get; set; }
        public static List<HelpMessage> MessageList { get; set; }
        public static List<BralaVik.Models.BralaVik> BralaViks { get; set; }
        public static PaymentConfig PaymentConfig { get; set; }

        /// <summary>
        /// Returns the content of the first message whose Name equals aName exactly, or null when
        /// no messages are loaded or none match.
        /// </summary>
        public static string LookupHelpMessage(string aName)
        {
            lock (ConfigInfoLock)
            {
                return MessageList?.FirstOrDefault(m => m.Name == aName)?.Content;
            }
        }

        /// <summary>
        /// Never returns null: a missing name yields a text that names it, so "Foo" gives "String
        /// table message undefined (Foo)".
        /// </summary>
        public static string LookupHelpMessageWithFailure(string aName)
        {
            lock (ConfigInfoLock)
            {
                var msg = LookupHelpMessage(aName);
                if (msg == null)
                    msg = "String table message undefined (" + aName + ")";

                return msg;
            }
        }

        /// <summary>
        /// The Payments_Error_Messages help message holds JSON. For
        /// {"paymentErrors":[{"code":5,"message":"Declined"}]} and errorCode 5 this returns
        /// "Declined". It gives null when the message, the array or a matching code is missing, and
        /// malformed JSON makes JObject.Parse throw.
        /// </summary>
        public static string LookupPaymentApiMessage(int errorCode)
        {
            lock (ConfigInfoLock)
            {
                var listJson = LookupHelpMessage("Payments_Error_Messages");
                if (listJson == null)
                    return null;
                var error = JObject.Parse(listJson)["paymentErrors"]?.FirstOrDefault(e => (int?)e["code"] == errorCode)?["message"];
                return (string)error;
            }
        }

        public static void ReadFromDb()
        {
            lock (ConfigInfoLock)
            {
                var repo = DataRepositoryService.PaymentRepository;

                var config = repo.GetConfig();

                // Stored values overwrite the fields whenever a stored config exists. When nothing
                // is stored, the hard-coded defaults below are used instead.
                if (config != null)
                {
                    // An existing PaymentConfig instance is updated in place rather than replaced.
                    if (PaymentConfig == null)
                        PaymentConfig = new PaymentConfig();
                    PaymentConfig.MerchantFeePrePaid = Convert.ToDouble(config.MerchantFeePrePaid);
                    PaymentConfig.MerchantFeePostPaid = Convert.ToDouble(config.MerchantFeePostPaid);
                    PaymentConfig.MaxBuyPowerValuePostPaid = Convert.ToDouble(config.MaximumPaymentAmountPostPaid);
                    PaymentConfig.MinBuyPowerValuePostPaid = Convert.ToDouble(config.MinimalPaymentAmountPostPaid);
                    PaymentConfig.MaxBuyPowerValuePrePaid = Convert.ToDouble(config.MaximumPaymentAmountPrepaid);
                    PaymentConfig.MinBuyPowerValuePrePaid = Convert.ToDouble(config.MinimalPaymentAmountPrepaid);
                }
                else
                {
                    // In this branch a new instance always replaces any earlier one, so values
                    // loaded before are discarded.
                    PaymentConfig = new PaymentConfig();
                    PaymentConfig.MerchantFeePrePaid = 0.6;
                    PaymentConfig.MerchantFeePostPaid = 0.6;
                    PaymentConfig.MaxBuyPowerValuePostPaid = 1000;
                    PaymentConfig.MinBuyPowerValuePostPaid = 10;
                    PaymentConfig.MaxBuyPowerValuePrePaid = 100000;
                    PaymentConfig.MinBuyPowerValuePrePaid = 0;
                }

                var faqs = DataRepositoryService.FaqRepository.GetList().ToList();

                Faqs.Clear();
                foreach (var faq in faqs)
                    Faqs.Add(faq);

                var tips = DataRepositoryService.TipRepository.GetList().ToList();
                Tips.Clear();
                foreach (var tip in tips)
                    Tips.Add(tip);

                var energyTips = DataRepositoryService.EnergyTipRepository.GetList().ToList();

                EnergyTips.Clear();
                foreach (var tip in energyTips)
                    EnergyTips.Add(tip);

                // These lists are replaced with new instances, unlike the observable collections
                // above.
                Apis = DataRepositoryService.HostApiRepository.GetList().ToList();
                Urls = DataRepositoryService.HostUrlRepository.GetList().ToList();
                MessageList = DataRepositoryService.HelpMessageRespository.GetList().ToList();

                var bralaViks = DataRepositoryService.PlanRepository.GetList().ToList();

                // The new list is assigned first and filled afterwards; the lock keeps readers out
                // until it is complete.
                BralaViks = new List<Models.BralaVik>();
                foreach (var plan in bralaViks)
                {
                    var planModel = AutoMapperConfig.Mapper.Map<Models.BralaVik>(plan);
                    // MilaTro is stored as a JSON string and is not part of the mapping, so it is
                    // filled in separately. It stays unset when the string is empty.
                    if (!string.IsNullOrEmpty(plan.MilaTroJson))
                        planModel.MilaTro = JsonConvert.DeserializeObject<MilaTro>(plan.MilaTroJson);
                    BralaViks.Add(planModel);
                }
            }
        }

        /// <summary>
        /// Ids that already start like absolute http, https or itms-apps addresses pass through
        /// unchanged. Other ids are looked up in Urls, giving null when Urls is not loaded or the
        /// id is unknown. urlID must not be null.
        /// </summary>
        public static string GetUrl(string urlID)
        {
            lock (ConfigInfoLock)
            {
                if (urlID.StartsWith("http://") || urlID.StartsWith("https://") || urlID.StartsWith("itms-apps"))
                    return urlID;
                var url = Urls?.FirstOrDefault(t => t.Id == urlID);
                return url?.Url;
            }
        }
    }
}

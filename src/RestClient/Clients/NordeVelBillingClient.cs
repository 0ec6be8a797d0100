/*
 * Wraps the billing service's endpoints in static async methods that each post to a relative path
 * and turn the JSON reply into response objects. Most network methods share one private instance
 * of the class and run their request inside HttpClientHelper.ExecuteAsync. Each copies the reply
 * text out of the lambda into a local, then deserializes it with Json.NET only when that text is
 * non-empty, returning null otherwise. Receipts go through a separately created RpcHttpClient
 * instead of the shared instance. The concession-card methods build their results locally without
 * sending any request.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.RestClient;
using BralaVik.RestClient.HostApiData;
using System.Collections.Generic;

namespace BralaVik.RestClient.Clients
{
    /// <summary>
    /// Callers never construct this class, because the constructor is private. The static methods
    /// are the only entry points, and most of them send requests through HPBaseClient's PostAsync
    /// on the single shared instance.
    /// </summary>
    public class NordeVelBillingClient : HPBaseClient
    {
        /// <summary>
        /// Created once by the static initializer before any static method can use it. The plan,
        /// MilaTro, account, payment, statement, balance, transaction and verify methods all post
        /// through this same instance, so any state the base class keeps between calls is shared by
        /// all of them.
        /// </summary>
        private static NordeVelBillingClient _nordeVelBillingClient = new NordeVelBillingClient();

        /// <summary>
        /// Passes the name "Billing" and the value 30000 to the base constructor; how they are used
        /// is defined in the base class.
        /// </summary>
        private NordeVelBillingClient() : base("Billing", 30000)
        {
        }

        private const string _DashboardOnTrackJsonResponse = @"[{
    ""AccountNumber"": ""372381"",
    ""ConsumerNumber"": ""80020502389"",
    ""Type"": ""onpeak"",
    ""LastUpdated"": ""2017-11-22T11:00:00.01"",
    ""OnPeak"":    
    {
        ""UsageStatus"": ""OnTrack"",
        ""UnitsUsed"": ""2.5"",
        ""MinutesLeft"": ""10"",
        ""LastPeakUsed"": ""3.5""
    }
  }]";

        private const string _DashboardWarningJsonResponse = @"[{
    ""AccountNumber"": ""419475"",
    ""ConsumerNumber"": ""80011441186"",
    ""Type"": ""Message"",
    ""LastUpdated"": ""2017-11-22T11:00:00.01"",
    ""Message"":    
    {
        ""Type"": ""Warning"",
        ""SubType"": ""sub type"",
        ""Title"": ""CYCLONE ANNE WARNING"",
        ""Details"": ""Tropical cyclone warnings and watches are two levels of alert issued by national bodies to coastal areas threatened by the imminent approach of a of tropical storm or hurricane intensity.They are notices to the local population and civil authorities to make appropriate preparation for the cyclone, including evacuation of vulnerable areas where necessary.\n\nPlease be careful in this event.\n\nMore Updates to come.""
    }
  }]";

        /// <summary>
        /// Posts to "plan/get" with no body and returns the parsed plan list, or null when the
        /// reply text is null or empty.
        /// </summary>
        public static async Task<List<DataSyncPlanResponse>> GetAllPlansAsync()
        {
            string response = string.Empty;
            // The lambda assigns the outer local, so the reply is read only after the task
            // returned by ExecuteAsync has completed.
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                response = await _nordeVelBillingClient.PostAsync("plan/get");
            });

            // Only a null or empty reply yields null at this check. Malformed JSON still reaches
            // the deserializer, which throws, and a JSON null literal deserializes to null anyway.
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<List<DataSyncPlanResponse>>(response);
            }

            return null;
        }

        /// <summary>
        /// Uses the same request-and-parse steps as GetAllPlansAsync, against "milatro/dashboard".
        /// </summary>
        public static async Task<List<DataSyncMilaTroDashboardResponse>> GetAllMilaTroDashboardsAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                response = await _nordeVelBillingClient.PostAsync("milatro/dashboard");
            });

            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<List<DataSyncMilaTroDashboardResponse>>(response);
            }

            return null;
        }

        /// <summary>
        /// Uses the same steps against "milatro/ledger" and parses the reply as a list of ledger
        /// responses.
        /// </summary>
        public static async Task<List<DataSyncMilaTroLedgerResponse>> GetAllMilaTroLedgersAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                response = await _nordeVelBillingClient.PostAsync("milatro/ledger");
            });

            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<List<DataSyncMilaTroLedgerResponse>>(response);
            }

            return null;
        }

        /// <summary>
        /// Posts to "account/get", then walks every parsed account before returning the list, so a
        /// single account without properties fails the whole call.
        /// </summary>
        public static async Task<List<DataSyncAccountResponse>> GetAllAccountsAsync()
        {
            string stringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                stringResponse = await _nordeVelBillingClient.PostAsync("account/get");
            });

            if (!string.IsNullOrEmpty(stringResponse))
            {
                var _accounts = JsonConvert.DeserializeObject<List<DataSyncAccountResponse>>(stringResponse);

                // Accounts are processed in reply order. If an exception is thrown partway, the
                // earlier accounts have already been changed, but the list is never returned.
                foreach(var Account in _accounts)
                {
                    // A null Properties collection throws a plain Exception whose message combines
                    // the account number with the name and email read from SessionInfo.UserInfo.
                    // An empty collection passes and simply has nothing to fill.
                    if (Account.Properties == null)
                        throw new Exception("No properties for account " + Account.AccountNumber + ", name: " + SessionInfo.UserInfo.Name + " (" + SessionInfo.UserInfo.Email + ")");
                    // Each property gets a new two-item ConcessionCards list, replacing whatever
                    // the reply held for that field. Every property receives its own list
                    // instance, so editing one property's cards does not affect another's.
                    foreach(var Property in Account.Properties)
                        Property.ConcessionCards = new List<PropertyConcessionCard>
                        {
                            new PropertyConcessionCard {CardNumber = "123456", CardName = "Peter Muster", CardType = "VeteransAffairsCard"},
                            new PropertyConcessionCard {CardNumber = "123456789P", CardName = "Hully Gully", CardType = "HealthCareCard"}
                        };
                }
                // Returns the same list that was deserialized, with the card lists already
                // assigned in place.
                return _accounts;
            }

            return null;
        }

        /// <summary>
        /// Unlike the list methods, this parses the reply as a single
        /// DataSyncPaymentArrangementResponse, so the endpoint must return a JSON object rather
        /// than an array.
        /// </summary>
        public static async Task<DataSyncPaymentArrangementResponse> GetAllPaymentArrangementsAsync()
        {
            string stringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                stringResponse = await _nordeVelBillingClient.PostAsync("payment/arrangements");
            });

            if (!string.IsNullOrEmpty(stringResponse))
            {
                return JsonConvert.DeserializeObject<DataSyncPaymentArrangementResponse>(stringResponse);
            }

            return null;
        }

        public static async Task<List<DataSyncStatementResponse>> GetAllStatementsAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                response = await _nordeVelBillingClient.PostAsync("statement/get");
            });

            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<List<DataSyncStatementResponse>>(response);
            }

            return null;
        }

        /// <summary>
        /// Sends the account number as a JSON body to "receipts". It uses its own RpcHttpClient,
        /// created per call, rather than the shared billing instance.
        /// </summary>
        public static async Task<List<DataSyncReceiptResponse>> GetReceiptsAsync(string accountNumber)
        {
            string stringResponse = string.Empty;
            var receiptData = new DataSyncReceiptRequest() { AccountNumber = accountNumber };

            // The client is disposed when the using block ends. That happens only after
            // ExecuteAsync has finished awaiting the post, so the request completes before
            // disposal.
            using (var httpPaymentClient = new RpcHttpClient())
            {
                await HttpClientHelper.ExecuteAsync(async (cancel) =>
                {
                    stringResponse = await httpPaymentClient.PostAsync("receipts", new JsonContent(receiptData));
                });
            }

            // Parsed only after the client is disposed. Because the reply was already copied into
            // a string, disposal does not affect it.
            if (!string.IsNullOrEmpty(stringResponse))
            {
                return JsonConvert.DeserializeObject<List<DataSyncReceiptResponse>>(stringResponse);
            }

            return null;
        }

        /// <summary>
        /// Posts to "balance" with no body and returns one balance entry per element of the JSON
        /// array.
        /// </summary>
        public static async Task<List<DataSyncBillingBalanceResponse>> GetBillingBalanceAsync()
        {
            string stringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                stringResponse = await _nordeVelBillingClient.PostAsync("balance");
            });

            if (!string.IsNullOrEmpty(stringResponse))
            {
                return JsonConvert.DeserializeObject<List<DataSyncBillingBalanceResponse>>(stringResponse);
            }

            return null;
        }

        /// <summary>
        /// Uses the same steps for "transactions", parsing the reply as a list of transaction
        /// responses.
        /// </summary>
        public static async Task<List<DataSyncTransactionResponse>> GetTransactionsAsync()
        {
            string stringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                stringResponse = await _nordeVelBillingClient.PostAsync("transactions");
            });

            if (!string.IsNullOrEmpty(stringResponse))
            {
                return JsonConvert.DeserializeObject<List<DataSyncTransactionResponse>>(stringResponse);
            }

            return null;
        }

        /// <summary>
        /// Wraps the statement id in a request object and posts it as JSON to "statement/report".
        /// The reply is parsed as one object, not a list.
        /// </summary>
        public static async Task<DataSyncStatementPdfResponse> GetStatementPdfAsync(long statementId)
        {
            var statementData = new DataSyncStatementPdfRequest() { StatementId = statementId };

            string stringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                stringResponse = await _nordeVelBillingClient.PostAsync("statement/report", new JsonContent(statementData));
            });

            if (!string.IsNullOrEmpty(stringResponse))
            {
                return JsonConvert.DeserializeObject<DataSyncStatementPdfResponse>(stringResponse);
            }

            return null;
        }

        /// <summary>
        /// Posts the account number as JSON to "account/verify" and parses a single response
        /// object.
        /// </summary>
        public static async Task<DataSyncVerifyAccountToPayAsyncResponse> VerifyAccountToPayAsync(string accountNumber)
        {
            var content = new DataSyncVerifyAccountToPayAsyncRequest() { AccountNumber = accountNumber };

            var stringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (cancel) =>
            {
                stringResponse = await _nordeVelBillingClient.PostAsync("account/verify", new JsonContent(content));
            });

            // An empty reply gives null, so callers must tell the case of no answer apart from a
            // negative verification result.
            if (!string.IsNullOrEmpty(stringResponse))
                return JsonConvert.DeserializeObject<DataSyncVerifyAccountToPayAsyncResponse>(stringResponse);

            return null;
        }
        /// <summary>
        /// Builds its answer locally from the first character of the card number, without
        /// contacting the server. The card name and consumer number arguments are not read, and the
        /// returned CardType and ConsumerNumber are fixed values.
        /// </summary>
        public static async Task<DataSyncConcessionCardVerifyResponse> ConcessionCardVerifyAsync(string cardName,
                                                                     string cardNumber,
                                                                     string ConsumerNumber)
        {
            var stringResponse = new DataSyncConcessionCardVerifyResponse()
            {
                CardType = "VeteransAffairsCard",
                ConsumerNumber = "12345678"
            };
            // The prefixes are checked in order. A number starting with "1", such as "123456",
            // yields "AlreadyInUse". One starting with "2" yields "NotContactOfAccount". Anything
            // else, including an empty string, yields "Ok". A null cardNumber throws here.
            if (cardNumber.StartsWith("1"))
            {
                stringResponse.ErrorCode = "AlreadyInUse";
            }
            else if (cardNumber.StartsWith("2"))
            {
                stringResponse.ErrorCode = "NotContactOfAccount";
            }
            else
            {
                stringResponse.ErrorCode = "Ok";
            }


            // The result comes back only after a fixed two-second delay, so callers see the same
            // wait whichever error code was chosen.
            await Task.Delay(2000);


            return stringResponse;
        }


        /// <summary>
        /// Returns an "Ok" result after a two-second delay for any input. Neither argument is read
        /// and nothing is sent.
        /// </summary>
        public static async Task<DataSyncConcessionCardUpdateResponse> ConcessionCardDeleteAsync(string cardNumber,
                                                                                                 string ConsumerNumber)
        {
            var stringResponse = new DataSyncConcessionCardUpdateResponse()
            {
                ErrorCode = "Ok"
            };

            await Task.Delay(2000);


            return stringResponse;
        }

        /// <summary>
        /// Behaves like the delete method: it returns "Ok" after two seconds and leaves both
        /// arguments unread.
        /// </summary>
        public static async Task<DataSyncConcessionCardUpdateResponse> ConcessionCardAddAsync(string cardNumber,
                                                                                              string ConsumerNumber)
        {
            var stringResponse = new DataSyncConcessionCardUpdateResponse()
            {
                ErrorCode = "Ok"
            };

            await Task.Delay(2000);


            return stringResponse;
        }

        /// <summary>
        /// Returns a concession configuration built in memory. It sets MaxCardsPerNMI to 2 and
        /// defines four card types, each with its own discount list.
        /// </summary>
        public static async Task<DataSyncConcessionResponse> GetConcessionAsync()
        {
            // A new object graph is built on every call, so callers may change the result without
            // affecting later calls. The health care and veterans' cards each list four discounts
            // and the other two list three. Every card starts with the same three discount keys in
            // the same order.
            var concessionResponse = new DataSyncConcessionResponse
            {
                Settings = new Settings
                {
                    MaxCardsPerNMI = 2
                },
                CardTypes = new List<DataSyncConcessionCard>
                {
               new DataSyncConcessionCard
                    {Key = "HealthCareCard", DisplayName = "Health Care Card",
                     Discounts = new List<DataSyncConcessionDiscount>
                    {
                        new DataSyncConcessionDiscount
                        {
                            Key = "ACR_AirConditioningRebate",
                            DisplayName = "Air-con rebate",
                            Order = "1"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "DCR_DependentChildRebate",
                            DisplayName = "Dependent child rebate",
                            Order = "2"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "EAP_EnergyAssistantPayment",
                            DisplayName = "WA Government Energy assistance payment",
                            Order = "3"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "ManagementEstablishmentFee",
                            DisplayName = "Account establishment fee",
                            Order = "3"
                        }
                    }
                    },
                     new DataSyncConcessionCard
                    {Key = "PensionerConcessionCard", DisplayName = "Pensioner Card",
                     Discounts = new List<DataSyncConcessionDiscount>
                    {
                        new DataSyncConcessionDiscount
                        {
                            Key = "ACR_AirConditioningRebate",
                            DisplayName = "Air-con rebate",
                            Order = "1"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "DCR_DependentChildRebate",
                            DisplayName = "Dependent child rebate",
                            Order = "2"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "EAP_EnergyAssistantPayment",
                            DisplayName = "WA Government Energy assistance payment",
                            Order = "3"
                        }
                    }
                    },
                     new DataSyncConcessionCard
                    {Key = "VeteransAffairsCard", DisplayName = "DVA Card",
                     Discounts = new List<DataSyncConcessionDiscount>
                    {
                        new DataSyncConcessionDiscount
                        {
                            Key = "ACR_AirConditioningRebate",
                            DisplayName = "Air-con rebate",
                            Order = "1"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "DCR_DependentChildRebate",
                            DisplayName = "Dependent child rebate",
                            Order = "2"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "EAP_EnergyAssistantPayment",
                            DisplayName = "WA Government Energy assistance payment",
                            Order = "3"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "ManagementEstablishmentFee",
                            DisplayName = "Account establishment fee",
                            Order = "4"
                        }
                    }
                     },
                     new DataSyncConcessionCard
                    {Key = "CommenwealthSeniorsHealthCard", DisplayName = "Commonwealth Seniors Card",
                     Discounts = new List<DataSyncConcessionDiscount>
                    {
                        new DataSyncConcessionDiscount
                        {
                            Key = "ACR_AirConditioningRebate",
                            DisplayName = "Air-con rebate",
                            Order = "1"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "DCR_DependentChildRebate",
                            DisplayName = "Dependent child rebate",
                            Order = "2"
                        },
                        new DataSyncConcessionDiscount
                        {
                            Key = "EAP_EnergyAssistantPayment",
                            DisplayName = "WA Government Energy assistance payment",
                            Order = "3"
                        }
                    }
                     }
                     }
            };

            // Task.FromResult returns an already completed task, so the await finishes at once and
            // the method does no asynchronous work.
            return await Task.FromResult(concessionResponse);
        }
    }
}

/*
 * A concession card that is itself the ordered list of its discount labels. Setting CardType looks
 * the type up in the concession repository. When the type is found, it copies the display name,
 * picks an icon and rebuilds the discount list from the type's stored JSON. An unknown type leaves
 * the earlier name, icon and discounts in place.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BralaVik.Data.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.Models
{
    public class ConcessionCard : List<Discount>
    {
        /// <summary>
        /// The repository entry for the current card type; null after a lookup that finds nothing.
        /// </summary>
        private ConcessionCardType _currentConcessionCardType;

        public ImageSource Icon { get; protected set; }

        public string DisplayName { get; set; }

        public string CardNumber { get; set; }

        public string CardName { get; set; }

        private string _cardType;
        public string CardType
        {
            get => _cardType;
            set
            {
                // Re-assigning the same value skips the lookup, so the list isn't rebuilt.
                if (_cardType != value)
                {
                    _cardType = value;

                    _currentConcessionCardType = DataRepositoryService.ConcessionRepository.GetCardType(_cardType);

                    if (_currentConcessionCardType != null)
                    {
                        DisplayName = _currentConcessionCardType.DisplayName;
                        LoadIcon();
                        LoadDiscounts();
                    }
                }
            }
        }

        public int AmountOfChildren { get; set; }

        public string ConsumerNMI { get; set; }

        public string ConsumerNMILocation { get; set; }

        /// <summary>
        /// Maps known card type strings to embedded image resources; any other value, including
        /// null, gets the unknown-card image.
        /// </summary>
        private void LoadIcon()
        {
            switch (_cardType)
            {
                case "HealthCareCard":
                    Icon = ImageSource.FromResource("BralaVik.Images.Concessions.healthcard.jpg", typeof(ConcessionCard));
                    break;
                case "PensionerConcessionCard":
                    Icon = ImageSource.FromResource("BralaVik.Images.Concessions.pensionercard.jpg", typeof(ConcessionCard));
                    break;
                case "CommenwealthSeniorsHealthCard":
                    Icon = ImageSource.FromResource("BralaVik.Images.Concessions.seniorscard.jpg", typeof(ConcessionCard));
                    break;
                case "VeteransAffairsCard":
                    Icon = ImageSource.FromResource("BralaVik.Images.Concessions.veteranscard.jpg", typeof(ConcessionCard));
                    break;
                case "VeteransAffairsGoldCard":
                    Icon = ImageSource.FromResource("BralaVik.Images.Concessions.veteransgoldcard.jpg", typeof(ConcessionCard));
                    break;
                default:
                    Icon = ImageSource.FromResource("BralaVik.Images.Concessions.unknowncard.png", typeof(ConcessionCard));
                    break;
            }
        }

        /// <summary>
        /// Replaces the list contents with one Discount per JSON entry, sorted by Order; empty JSON
        /// or a null deserialization result leaves the list empty.
        /// </summary>
        private void LoadDiscounts()
        {
            // Clearing first stops discounts from a previous card type from piling up.
            Clear();

            if (!string.IsNullOrEmpty(_currentConcessionCardType.DiscountsJson))
            {
                var discounts = JsonConvert.DeserializeObject<List<DataSyncConcessionDiscount>>(_currentConcessionCardType.DiscountsJson);

                if (discounts != null)
                {
                    foreach (var discount in discounts.OrderBy(d => d.Order))
                    {
                        Add(new Discount { DisplayString = discount.DisplayName });
                    }
                }
            }
        }
    }
}

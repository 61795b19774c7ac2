/*
 * Checks the map after login: which seeded pharmacies become markers and in which colour, the info
 * window, the compass heading, and reloads by current location or search-this-area. It also covers
 * location being off, and the pharmacy and address searches. Markers appear in the screen text as
 * a colour followed by latitude and longitude.
 */
using Xunit;

namespace AntiRupture.Tests
{
    public class MapTests : AppTest
    {
        [Fact]
        public void MapShowsNearbyPharmaciesColouredByTheirLastReport()
        {
            var map = Login();
            Assert.Contains("azure -23.6208,-46.6985", map);   // never reported
            Assert.Contains("green -23.6275,-46.702", map);    // award 5 days ago
            Assert.Contains("azure -23.614,-46.705", map);     // award 40 days ago
            Assert.Contains("red -23.6295,-46.693", map);      // rupture
            Assert.DoesNotContain("-46.653", map);             // 5 km away
            Assert.DoesNotContain("-23.6215,-46.701", map);    // a distributor
            // Marker 0 opens the info window of the nearest pharmacy, 270m away.
            var info = Do("marker 0");
            Assert.Contains("search_map_info_window_account_name TextView \"Drogaria Santo Amaro\"", info);
            Assert.Contains("search_map_info_window_acc_distance TextView \"270m\"", info);
            // A compass heading of 90 is expected to set the map bearing to 90.
            Assert.Contains("bearing 90", Do("heading 90"));
        }

        [Fact]
        public void CurrentLocationAndSearchThisAreaReloadTheMap()
        {
            Login();
            // After the GPS moves near Campo Belo, the current-location button recentres the
            // camera there and leaves a single red marker.
            var map = Do("gps -23.6112 -46.6550", "tap search_map_current_location_layout");
            Assert.Contains("camera -23.611,-46.653", map);
            Assert.Contains("marker 0 red -23.611,-46.653", map);
            Assert.DoesNotContain("marker 1", map);
            // The GPS moves back near the first area, yet the same single marker is expected, so
            // this reload follows the camera rather than the new fix.
            map = Do("gps -23.6215 -46.7010", "tap search_map_search_this_area_layout");
            Assert.Contains("marker 0 red -23.611,-46.653", map);
            Assert.DoesNotContain("marker 1", map);
        }

        [Fact]
        public void CurrentLocationWithLocationOffOffersTheSettings()
        {
            Login();
            var alert = Do("location off", "tap search_map_current_location_layout");
            Assert.Contains("message TextView \"Location is turned off. Do you want to open the location settings?\"", alert);
            // Confirming the alert opens the system location settings.
            Assert.StartsWith("[android.settings.LOCATION_SOURCE_SETTINGS]", Do("tap btnYes"));
        }

        [Fact]
        public void SearchFindsPharmaciesNearestFirstAndOpensOne()
        {
            Login();
            var list = Do("focus search_map_esp_fuzzy_search", "type fullTextSearchEditText drogaria");
            // Rows run nearest first; the closest shows metres such as 270m, and the farthest
            // shows kilometres with two decimals such as 5.03 Km.
            Assert.Contains("row 0: Drogaria Santo Amaro | Rua Alexandre Dumas, 1200, São Paulo, SP | 270m", list);
            Assert.Contains("row 3: Drogaria Campo Belo | Avenida Vereador José Diniz, 3300, São Paulo, SP | 5.03 Km", list);
            Assert.Contains("pdv_account_name TextView \"Drogaria Santo Amaro\"", Do("item SearchAccountListView 0"));
            // Back from the pharmacy screen returns to the search list; the second pass checks
            // this still holds after going home and searching again.
            Assert.Contains("SearchAccountListView ListView", Do("back"));
            Assert.Contains("search_map_esp_fuzzy_search EditText", Do("home"));
            Do("focus search_map_esp_fuzzy_search", "type fullTextSearchEditText drogaria", "item SearchAccountListView 0");
            Assert.Contains("SearchAccountListView ListView", Do("back"));
        }

        [Fact]
        public void SearchNeedsMoreThanThreeLetters()
        {
            Login();
            // Four letters list results, three clear them, and four again brings them back.
            Assert.Contains("row 0: Drogaria Santo Amaro", Do("focus search_map_esp_fuzzy_search", "type fullTextSearchEditText drog"));
            Assert.DoesNotContain("row 0", Do("type fullTextSearchEditText dro"));
            Assert.Contains("row 0: Drogaria Santo Amaro", Do("type fullTextSearchEditText drog"));
        }

        [Fact]
        public void AddressSearchCentresTheMapOnThePlace()
        {
            Login();
            var places = Do("focus search_map_esp_fuzzy_search", "tap addressSelectorLayout", "type fullTextSearchEditText avenida vereador");
            Assert.Contains("row 0: Avenida Vereador José Diniz, Campo Belo, São Paulo - SP", places);
            var map = Do("item SearchAdressListView 0");
            Assert.Contains("marker 0 red -23.611,-46.653", map);
            Assert.DoesNotContain("marker 1", map);
            // With location off, choosing an address still centres the map on it and shows the
            // same marker.
            map = Do("location off", "focus search_map_esp_fuzzy_search", "tap addressSelectorLayout", "type fullTextSearchEditText avenida vereador", "item SearchAdressListView 0");
            Assert.Contains("marker 0 red -23.611,-46.653", map);
        }
    }
}

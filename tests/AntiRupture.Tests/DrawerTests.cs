/*
 * Exercises the drawer screens after logging in against the seeded server: rupture history, award
 * history, ranking, brands, help and back navigation. Each test reads the screen text returned by
 * Do and checks for view lines and list rows, whose cells are separated by bars and sometimes
 * wrapped in asterisks.
 */
using Xunit;

namespace AntiRupture.Tests
{
    public class DrawerTests : AppTest
    {
        [Fact]
        public void RuptureHistoryListsTheReportsAndTheirProducts()
        {
            Login();
            var history = Do("menu navigation_ruptureLog");
            // The empty-list message exists in the layout but is marked gone while reports are
            // listed.
            Assert.Contains("no_register_msg TextView \"No data found.\" gone", history);
            Assert.Contains("row 0: *Farmácia Granja Julieta* | *Date* |", history);
            Assert.Contains("row 7: *Drogaria Campo Belo*", history);
            // Opening the first history row shows that report's products under the same pharmacy
            // name.
            var products = Do("item brand_list 0");
            Assert.Contains("rupture_product_account_name TextView \"Farmácia Granja Julieta\"", products);
            Assert.Contains("row 0: *Cardiovyx 50 mg 30 comprimidos* | Cardiovyx", products);
            Assert.Contains("row 1: *Novalgex 500 mg 20 comprimidos* | Novalgex", products);
        }

        [Fact]
        public void RuptureHistoryWithoutReportsSaysSo()
        {
            Login("maria.souza", "senha456");
            var history = Do("menu navigation_ruptureLog");
            // The newline right after the text means no visibility flag follows, so for this user
            // with no reports the message is shown.
            Assert.Contains("no_register_msg TextView \"No data found.\"\n", history);
            Assert.DoesNotContain("row 0", history);
        }

        [Fact]
        public void AwardHistoryOpensThePharmacy()
        {
            Login();
            var awards = Do("menu navigation_awards");
            Assert.Contains("row 0: *Farmácia Chácara Santo Antônio*", awards);
            Assert.Contains("row 1: *Drogaria Alto da Boa Vista*", awards);
            // The first award row opens the pharmacy screen, which shows the award as the last
            // report.
            var pdv = Do("item activity_call_list_view 0");
            Assert.Contains("pdv_account_name TextView \"Farmácia Chácara Santo Antônio\"", pdv);
            Assert.Contains("pdv_last_report TextView \"Last report: Award on", pdv);
        }

        /// <summary>
        /// Each case gives the expected position label and one row to find; position 12 and "-"
        /// both leave row 9 as the last visible row.
        /// </summary>
        [Theory]
        [InlineData("joao.silva", "senha123", "3", "row 2: *3* | *João Silva* | *8* |")]
        [InlineData("lucas.rocha", "senha111", "12", "row 9: 10 | Larissa Gomes | 3 |")]
        [InlineData("maria.souza", "senha456", "-", "row 9: 10 | Larissa Gomes | 3 |")]
        public void RankingPlacesTheUser(string username, string password, string position, string row)
        {
            Login(username, password);
            var ranking = Do("menu navigation_ranking");
            Assert.Contains("rankingUserPositionLabel TextView \"" + position + "\"", ranking);
            Assert.Contains("row 0: 1 | Carla Mendes | 10 |", ranking);
            Assert.Contains(row, ranking);
            // Asterisk-wrapped cells are expected exactly when the logged-in user is joao.silva,
            // the only case whose own row is listed.
            Assert.Equal(username == "joao.silva", ranking.Contains("| *"));
            // The list holds at most ten rows, numbered 0 to 9, and Pedro Lopes is expected not to
            // appear at all.
            Assert.DoesNotContain("row 10", ranking);
            Assert.DoesNotContain("Pedro Lopes", ranking);
        }

        [Fact]
        public void BrandsListsTheActiveBrands()
        {
            Login();
            var brands = Do("menu navigation_brands");
            Assert.Contains("toolbar_title TextView \"Brands\"", brands);
            Assert.Contains("row 0: Cardiovyx\n", brands);
            Assert.Contains("row 2: Respirall\n", brands);
            // Three brands are expected, so there is no row 3.
            Assert.DoesNotContain("row 3", brands);
        }

        [Fact]
        public void BrandsWithoutNetworkShowTheAlert()
        {
            Login();
            // With the network off, opening Brands shows the no-connection alert instead of the
            // list.
            Assert.Contains("message TextView \"No internet connection.", Do("network off", "menu navigation_brands"));
        }

        [Theory]
        [InlineData("en")]
        [InlineData("pt")]
        public void HelpLoadsThePageInTheDeviceLanguage(string language)
        {
            Login(language: language);
            // The help URL embeds the login language code, so en and pt lead to different paths.
            Assert.Contains("web_view WebView url https://www.help-portal.example/" + language + "/_tenant/sample-tenant/help", Do("menu navigation_help"));
        }

        [Fact]
        public void BackGoesToTheMapThenToTheHomeScreen()
        {
            Login();
            // Back from a drawer screen returns to the map, and a second back leaves the app for
            // the home screen.
            Assert.Contains("search_map_esp_fuzzy_search EditText", Do("menu navigation_ranking", "back"));
            Assert.StartsWith("[home screen]", Do("back"));
        }
    }
}

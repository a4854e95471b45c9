namespace Gallerel.Libraries.Azure.Models;

public enum ApiVersion
{
    /// <summary>
    /// Null is the default value and means the api-version parameter is left out.
    /// </summary>
    Null = 0,
    /// <summary>
    /// 2014-09-01
    /// </summary>
    V_2014_09_01 = 1,
    /// <summary>
    /// 2015-05-01
    /// </summary>
    V_2015_05_01,
    /// <summary>
    /// 2015-08-01-preview
    /// </summary>
    V_2015_08_01_preview,
    /// <summary>
    /// 2015-01-01
    /// </summary>
    V_2015_01_01,
    /// <summary>
    /// 2015-08-01
    /// </summary>
    V_2015_08_01,
    /// <summary>
    /// 2015-11-01
    /// </summary>
    V_2015_11_01,
    /// <summary>
    /// 2016-03-01
    /// </summary>
    V_2016_03_01,
    /// <summary>
    /// 2016-06-01
    /// </summary>
    V_2016_06_01,
    /// <summary>
    /// 2016-08-01
    /// </summary>
    V_2016_08_01,
    /// <summary>
    /// 2016-10-01
    /// </summary>
    V_2016_10_01,
    /// <summary>
    /// 2017-04-01
    /// </summary>
    V_2017_04_01,
    /// <summary>
    /// 2017-05-01-preview
    /// </summary>
    V_2017_05_01_preview,
    /// <summary>
    /// 2018-04-20
    /// </summary>
    V_2018_04_20,
    /// <summary>
    /// 2018-06-01
    /// </summary>
    V_2018_06_01,
    /// <summary>
    /// 2018-11-01
    /// </summary>
    V_2018_11_01,
    /// <summary>
    /// 2019-04-01
    /// </summary>
    V_2019_04_01,
    /// <summary>
    /// 2019-07-01
    /// </summary>
    V_2019_07_01,
    /// <summary>
    /// 2019-06-01
    /// </summary>
    V_2019_06_01,
    /// <summary>
    /// 2019-08-01
    /// </summary>
    V_2019_08_01,
    /// <summary>
    /// 2019-10-01
    /// </summary>
    V_2019_10_01,
    /// <summary>
    /// 2019-11-01
    /// </summary>
    V_2019_11_01,
    /// <summary>
    /// 2019-12-01
    /// </summary>
    V_2019_12_01,
    /// <summary>
    /// 2020-01-01
    /// </summary>
    V_2020_01_01,
    /// <summary>
    /// 2020-06-01
    /// </summary>
    V_2020_06_01,
    /// <summary>
    /// 2020-12-01
    /// </summary>
    V_2020_12_01,
    /// <summary>
    /// 2021-05-01-preview
    /// </summary>
    V_2021_05_01_preview,
    /// <summary>
    /// 2021-06-01-preview
    /// </summary>
    V_2021_06_01_preview,
    /// <summary>
    /// 2021-08-01
    /// </summary>
    V_2021_08_01,
    /// <summary>
    /// 2021-11-01
    /// </summary>
    V_2021_11_01,
    /// <summary>
    /// 2022-03-01
    /// </summary>
    V_2022_03_01,
    /// <summary>
    /// 2022-06-15
    /// </summary>
    V_2022_06_15,
    /// <summary>
    /// 2022-08-01
    /// </summary>
    V_2022_08_01,
    /// <summary>
    /// Members are not in date order, so never compare versions by their numeric value.
    /// </summary>
    V_2023_05_01,
    V_2023_12_01,
    V_2024_03_01,
    V_2024_04_01,
    V_2024_05_01,
    V_2015_05_01_preview,
    V_2014_04_01_preview
}

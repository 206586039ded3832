/// <summary>
/// Vue météo d'un template ("&lt;template&gt;_Weather") : elle s'abonne au module pour se mettre à jour.
/// </summary>
public interface IWeatherMenu
{
    void Init(WeatherModule module);
}

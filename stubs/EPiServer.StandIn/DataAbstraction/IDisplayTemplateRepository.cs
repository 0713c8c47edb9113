/*
 * Stand-in for the CMS framework: stores display templates by key.
 */
namespace EPiServer.DataAbstraction;

public interface IDisplayTemplateRepository
{
    DisplayTemplate? Load(string key);

    IEnumerable<DisplayTemplate> List();

    void Save(DisplayTemplate displayTemplate);

    void Delete(string key);
}

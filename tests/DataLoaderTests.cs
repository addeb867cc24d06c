/*
 * Checks that DataLoader turns LitJson data into MaterialDatabase.LabMaterial values. A
 * server-style reply, an object keyed by id strings, is flattened into an array of its values and
 * loaded. The result is written back with toJson and read again, and a record missing some keys is
 * checked for the defaults it keeps.
 */
using System.Linq;
using Core.Data.Loaders;
using Data;
using LitJson;
using Xunit;

public class DataLoaderTests
{
    // Shaped as HTTPService.loadShowMaterial hands it on: the values of a show_material2 reply.
    static MaterialDatabase.LabMaterial[] load(string reply)
    {
        var json = JsonMapper.ToObject(reply);
        var array = new JsonData();
        array.SetJsonType(JsonType.Array);
        // The key strings are dropped and only the values are kept, in the order the test expects:
        // "0" then "3" become elements 0 and 1.
        foreach (string key in json.Keys)
            array.Add(json[key]);
        return DataLoader.load<MaterialDatabase.LabMaterial[]>(array);
    }

    const string reply = "{\"0\":{\"labMachineId\":1,\"materialId\":0,\"materialName\":\"salt\",\"materialNum\":4},"
        + "\"3\":{\"labMachineId\":1,\"materialId\":3,\"materialName\":\"iron\",\"materialNum\":0}}";

    [Fact]
    public void LoadsEveryMaterialAndItsStock()
    {
        var m = load(reply);
        Assert.Equal(new[] { 0, 3 }, m.Select(x => x.materialId));
        Assert.Equal(new[] { 4, 0 }, m.Select(x => x.materialNum));
        Assert.Equal("iron", m[1].materialName);
        Assert.All(m, x => Assert.Equal(1, x.labMachineId));
    }

    [Fact]
    public void ToJsonGivesTheValuesBack()
    {
        var db = new MaterialDatabase { labMaterials = load(reply) };
        var json = db.toJson();
        Assert.Equal("salt", (string)json["labMaterials"][0]["materialName"]);
        Assert.Equal(4, (int)json["labMaterials"][0]["materialNum"]);
        Assert.Equal(load(reply).Select(x => x.materialNum), DataLoader.load<MaterialDatabase>(json).labMaterials.Select(x => x.materialNum));
    }

    [Fact]
    public void AMissingKeyKeepsItsDefault()
    {
        // The record has no materialNum or materialName, so those fields show what the type itself
        // starts with.
        var m = load("{\"2\":{\"labMachineId\":0,\"materialId\":2}}");
        // 50 is not in the JSON, so it can only be the field's own default; materialName, also
        // absent, stays null.
        Assert.Equal(50, m[0].materialNum);
        Assert.Null(m[0].materialName);
        Assert.Equal(2, m[0].materialId);
    }
}

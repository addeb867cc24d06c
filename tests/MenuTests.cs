/*
 * Checks that opening the menu fills the shared DataContainer with lab settings and each machine's
 * material stock, taken from the lab server or from fallback values when a request fails or
 * returns nothing. Every test builds the menu through loadMenu and then reads the container it
 * returns. Environment variables set before loading redirect the server address or change the
 * expected certificate pin.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using Xunit;

public class MenuLoadingTests : LabTest
{
    public MenuLoadingTests(LabServerFixture server) : base(server) { }

    /// <summary>
    /// Adding a UIScene starts the load, and Engine.Settle runs before the container is read, so
    /// assertions see the loaded data.
    /// </summary>
    static DataContainer loadMenu()
    {
        new GameObject("Menu").AddComponent<UIScene>();
        Engine.Settle(0);
        return DataContainer.get();
    }

    [Fact]
    public void LoadsTheLabAndEachMachinesStockFromTheServer()
    {
        var data = loadMenu();
        Assert.Equal(3, data.labParam.lab_row_num);
        Assert.Equal(new[] { 0, 1, 2 }, data.materialDatabases.Keys.OrderBy(k => k));
        Assert.Equal(6, data.materialParam(0).labMaterials.Length);
        Assert.Equal(0, data.materialParam(0).getMaterialNumber(3));
        Assert.Equal(5, data.materialParam(1).getMaterialNumber(3));
        Assert.True(data.loaded);
    }

    [Fact]
    public void AWrongPinFailsTheRequestsAndLoadsTheFallbacks()
    {
        // A pin that does not match the server certificate makes every request fail, so fallback
        // values are expected.
        Environment.SetEnvironmentVariable("LAB_SERVER_SHA256", "00");
        var data = loadMenu();
        Assert.Equal(5, data.labParam.lab_bottle_num);
        Assert.Equal(3, data.materialDatabases.Count);
        Assert.All(data.materialDatabases.Values, m => Assert.Equal(new[] { 0, 1, 2 }, m.labMaterials.Select(x => x.labMachineId)));
        Assert.Equal(50, data.materialParam(2).getMaterialNumber(0));
        Assert.True(data.loaded);
    }

    [Fact]
    public async Task AnEmptyMaterialListLoadsTheFallbackForThatMachine()
    {
        var server = WebApplication.Create();
        // Port 0 lets the system pick a free port; Urls.First() after Start gives the bound
        // address.
        server.Urls.Add("http://127.0.0.1:0");
        server.MapPost("/load_lab_var2", () => new { lab_machine_num = 2 });
        // An empty object means machine 1 has no materials, so it gets the fallback list asserted
        // below.
        server.MapPost("/show_material2", () => new { });
        server.Start();
        Environment.SetEnvironmentVariable("LAB_SERVER_URL", server.Urls.First() + "/");
        var data = loadMenu();
        await server.StopAsync();
        Assert.True(data.loaded);
        Assert.Equal(new[] { 0, 1 }, data.materialParam(1).labMaterials.Select(x => x.labMachineId));
    }
}

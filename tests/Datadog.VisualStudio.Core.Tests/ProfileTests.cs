/*
 * Reads a small .NET profile the way the web API client does and checks its top functions and call
 * trees. Frame rows index the strings table column by column of the frame schema. The flame graph
 * nests [frame, total, children]: root 100 holds PlaceOrder 70, with ValidateCart 30 and Save 25
 * under PlaceOrder, ValidateCart 10 under Save, plus ValidateCart 20 directly under the root.
 */
using System.Text.Json;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Profiles;

namespace Datadog.VisualStudio.Core.Tests;

public class ProfileTests
{
    // Frames: 0 root, 1 PlaceOrder, 2 ValidateCart (line 17), 3 Save, 4 ValidateCart (line 9).
    private const string Json = """
        {
          "family": "dotnet",
          "frameSchema": [ "assembly", "namespace", "class", "classGenerics", "method", "methodGenerics", "methodSignature", "line" ],
          "strings": [ "", "[root]", "Shop", "Shop.Orders", "OrderService", "PlaceOrder", "42", "ValidateCart", "17", "Save", "9" ],
          "frames": [ [ 0, 0, 1, 0, 0, 0, 0, 0 ], [ 2, 3, 4, 0, 5, 0, 0, 6 ], [ 2, 3, 4, 0, 7, 0, 0, 8 ], [ 2, 3, 4, 0, 9, 0, 0, 10 ], [ 2, 3, 4, 0, 7, 0, 0, 10 ] ],
          "flameGraph": [ 0, 100, [ [ 1, 70, [ [ 2, 30, [] ], [ 3, 25, [ [ 4, 10, [] ] ] ] ] ], [ 2, 20, [] ] ] ]
        }
        """;

    // Read the way the web API client reads answers.
    private static readonly Profile Profile = JsonSerializer.Deserialize<Profile>(Json, new JsonSerializerOptions(JsonSerializerDefaults.Web));

    [Fact]
    public void ReadsAProfileAndItsTopFunctions()
    {
        // Self values are ValidateCart 30 + 10 + 20 = 60, with its two frames counted as one
        // function; PlaceOrder 70 − 30 − 25 = 15; and Save 25 − 10 = 15. The root is not listed.
        var top = Profile.GetTopFunctions(10).ToList();

        Assert.IsType<NetProfile>(Profile);
        Assert.Equal(["OrderService.ValidateCart", "OrderService.PlaceOrder", "OrderService.Save"], top.Select(f => Profile.GetFrameName(f.Frames.First())));
        Assert.Equal([60L, 15L, 15L], top.Select(f => f.SelfValue));
        Assert.Equal(25, top[1].Percentage);

        // A schema without the generics columns, and a row shorter than its schema.
        var slim = new NetProfile { Schema = ["class", "method", "line"], Strings = ["OrderService", "Save"], Frames = [[0, 1]] };
        Assert.Equal("OrderService.Save", slim.GetFrameName(new Frame { Key = 0 }));
        Assert.Null(slim.GetString(new Frame { Key = 0 }, "line"));
    }

    [Fact]
    public void BuildsTheCalleeTreeOfAFunction()
    {
        var placeOrder = Profile.GetTopFunctions(10).Single(f => f.Key.Contains("PlaceOrder"));

        var root = Assert.Single(CallTree.Create(Profile, placeOrder.Key, isCaller: false));

        Assert.Equal(70, root.TotalValue);
        Assert.Equal(["OrderService.ValidateCart:30", "OrderService.Save:25"], root.Frames.Select(f => $"{Profile.GetFrameName(f)}:{f.TotalValue}"));
        Assert.Equal(10, Assert.Single(root.Frames[1].Frames).TotalValue);
    }

    [Fact]
    public void BuildsTheCallerTreeOfAFunctionOverAllItsCalls()
    {
        var validateCart = Profile.GetTopFunctions(10).First();

        // Covers every call of ValidateCart, 60 in all: 30 under PlaceOrder (50 percent of 60) and
        // 10 under Save, whose caller is PlaceOrder. The 20 called straight from the root adds no
        // caller frame.
        var root = Assert.Single(CallTree.Create(Profile, validateCart.Key, isCaller: true));

        Assert.Equal(60, root.TotalValue);
        Assert.Equal(["OrderService.PlaceOrder:30", "OrderService.Save:10"], root.Frames.Select(f => $"{Profile.GetFrameName(f)}:{f.TotalValue}"));
        Assert.Equal(50, root.Frames[0].Percentage);
        var caller = Assert.Single(root.Frames[1].Frames);
        Assert.Equal("OrderService.PlaceOrder", Profile.GetFrameName(caller));
        Assert.Equal(10, caller.TotalValue);
    }
}

// Stand-ins for the outside servers that cannot be had here. Each stand-in keeps its state in
// memory and maps its endpoints on this one web application.
using Microsoft.AspNetCore.Builder;

namespace StandIns
{
    public static class StandInServer
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            Smtp.Map(app);
            MoodleStandIn.Map(app);
            Signbox.Map(app);
            GradingStandIn.Map(app);
            return app;
        }
    }
}

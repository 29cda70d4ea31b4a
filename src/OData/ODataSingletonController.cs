/*
 * Serves one TSingleton instance, supplied by the constructor, as an OData singleton. GET returns
 * it with query options applied, PATCH changes only the properties sent, and PUT passes the sent
 * object to Copy along with the held instance.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Query;

namespace Jalnovik.AspNetCore.OData;

public abstract class ODataSingletonController<TSingleton> : ODataController
    where TSingleton : class
{
    private readonly TSingleton singleton;

    protected ODataSingletonController( TSingleton singleton )
    {
        this.singleton = singleton;
    }
    
    [HttpGet]
    [EnableQuery]
    public ActionResult<TSingleton> Get() => Ok( singleton );
    
    [HttpPatch]
    public IActionResult Patch( [FromBody] Delta<TSingleton> item )
    {
        // A missing or unreadable body binds as null and gets a 400 before anything changes.
        if( item is null )
            return BadRequest();
        
        // Properties left out of the request keep their current values on the held instance.
        item.Patch( singleton );
        return Updated( singleton );
    }

    [HttpPut]
    public IActionResult Put( [FromBody] TSingleton item )
    {
        if ( item is null )
            return BadRequest();
        
        item.Copy( singleton );

        return Updated( item );
    }
}

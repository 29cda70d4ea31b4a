/*
 * Exposes OData create, read, update and delete endpoints for one entity set of an Entity
 * Framework context, with entities addressed by a Guid key. Each keyed action loads the entity
 * with FindAsync and returns 404 if it is absent. PUT copies the body onto the loaded entity
 * through UpdateModelToEntity and marks it modified. PATCH applies a Delta after putting back the
 * stored value of every changed property whose ODataNotUpdateAttribute is set to true. Every save
 * and lookup is cancelled through HttpContext.RequestAborted.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Microsoft.EntityFrameworkCore;
using Jalnovik.ComponentModel.Attributes;
using Jalnovik.Extensions.Http;

namespace Jalnovik.AspNetCore.OData;

/// <summary>
/// Base controller which supports query mappings.
/// </summary>
/// <remarks>
/// Automatically copies all "updatable" fields ("can read", "can write" and not "<see cref="ODataNotUpdateAttribute"/>") from source to target.
/// </remarks>
public abstract class ODataCrudControllerBase<TEntity, TDbContext> : ODataController where TEntity : class where TDbContext : DbContext
{
    /// <summary>
    /// The context is injected and shared by all actions of one controller instance. It tracks
    /// entities loaded by FindAsync, and SaveChangesAsync persists them.
    /// </summary>
    protected readonly TDbContext dbContext;

    protected ODataCrudControllerBase(TDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    [HttpGet]
    [EnableQuery(MaxExpansionDepth = 1, PageSize = 100)]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesDefaultResponseType(typeof(ApiErrorJsonResponse<ProblemDetails>))]
    public virtual ActionResult<IQueryable<TEntity>> Get()
    {
        // The query stays deferred, so EnableQuery can add filtering, ordering, a page size of 100
        // and at most one level of expansion before anything runs against the database.
        IQueryable<TEntity> entities = dbContext.Set<TEntity>().AsQueryable();
        return Ok(entities);
    }

    [HttpGet("{key}")]
    [EnableQuery(MaxExpansionDepth = 1)]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesDefaultResponseType(typeof(ApiErrorJsonResponse<ProblemDetails>))]
    public virtual async Task<ActionResult<TEntity>> Get(Guid key)
    {
        // FindAsync returns an entity already tracked by the context before it queries the
        // database. The Guid must match a single-column primary key.
        TEntity? result = await dbContext.Set<TEntity>().FindAsync(new object [] {key}, HttpContext.RequestAborted).ConfigureAwait(false);
        if (result == null)
        {
            return NotFound();
        }
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(StatusCodes.Status201Created)]
    [ProducesDefaultResponseType(typeof(ApiErrorJsonResponse<ProblemDetails>))]
    public virtual async Task<ActionResult<TEntity>> Post([FromBody] TEntity entity)
    {
        // The whole body is inserted as given, because ODataNotUpdateAttribute filtering is
        // applied only on update.
        dbContext.Add(entity);
        await dbContext.SaveChangesAsync(HttpContext.RequestAborted).ConfigureAwait(false);
        return Created(entity);
    }

    [HttpPut("{key}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesDefaultResponseType(typeof(ApiErrorJsonResponse<ProblemDetails>))]
    public virtual async Task<ActionResult<TEntity>> Put(Guid key, [FromBody] TEntity updatedEntity)
    {
        TEntity? existingEntity = await dbContext.Set<TEntity>().FindAsync(new object[] { key }, HttpContext.RequestAborted).ConfigureAwait(false);
        if (existingEntity == null)
        {
            return NotFound();
        }

        // Collection-typed properties and properties marked with ODataNotUpdateAttribute keep the
        // values stored on existingEntity.
        UpdateModelToEntity(updatedEntity, existingEntity);
        // Setting the state to Modified flags every property, so the save writes the full row and
        // not just the values that changed.
        dbContext.Entry(existingEntity).State = EntityState.Modified;

        await dbContext.SaveChangesAsync(HttpContext.RequestAborted).ConfigureAwait(false);
        return Updated(existingEntity);
    }

    [HttpPatch("{key}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesDefaultResponseType(typeof(ApiErrorJsonResponse<ProblemDetails>))]
    public virtual async Task<ActionResult<TEntity>> Patch(Guid key, Delta<TEntity> updatedEntity)
    {
        TEntity? existingEntity = await dbContext.Set<TEntity>().FindAsync(new object[] { key }, HttpContext.RequestAborted).ConfigureAwait(false);
        if (existingEntity == null)
        {
            return NotFound();
        }

        // existingEntity is tracked from FindAsync, so change detection during SaveChangesAsync
        // picks up the values that Patch writes.
        PatchEntity(updatedEntity, existingEntity);

        await dbContext.SaveChangesAsync(HttpContext.RequestAborted).ConfigureAwait(false);
        return Updated(existingEntity);
    }

    [HttpDelete("{key}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesDefaultResponseType(typeof(ApiErrorJsonResponse<ProblemDetails>))]
    public virtual async Task<ActionResult> Delete(Guid key)
    {
        TEntity? entity = await dbContext.Set<TEntity>().FindAsync(new object[] { key }, HttpContext.RequestAborted).ConfigureAwait(false);
        if (entity == null)
        {
            return NotFound();
        }

        dbContext.Set<TEntity>().Remove(entity);
        await dbContext.SaveChangesAsync(HttpContext.RequestAborted).ConfigureAwait(false);
        return NoContent();
    }

    /// <summary>
    /// Derived controllers can override this to change how a PUT body is merged. By default it uses
    /// the property filter in ModelExtensions.Copy.
    /// </summary>
    protected virtual void UpdateModelToEntity(TEntity source, TEntity target)
    {
        source.Copy(target);
    }

    private static void PatchEntity(Delta<TEntity> deltaEntity, TEntity entity)
    {
        // For example, a PATCH body containing Name and a property whose attribute Value is true
        // updates Name, and the other property keeps its stored value.
        IEnumerable<string> changedProperties = deltaEntity.GetChangedPropertyNames();

        foreach (string propertyName in changedProperties)
        {
            // A name that does not match a public property of TEntity returns null and is skipped.
            PropertyInfo? propertyInfo = typeof(TEntity).GetProperty(propertyName);
            if (propertyInfo != null)
            {
                // Unlike Copy, this lookup ignores inherited attributes and honors only attributes
                // whose Value is true.
                ODataNotUpdateAttribute? attribute = propertyInfo.GetCustomAttributes(typeof(ODataNotUpdateAttribute), false).FirstOrDefault() as ODataNotUpdateAttribute;

                if (attribute?.Value ?? false)
                {
                    object? originalValue = propertyInfo.GetValue(entity);
                    // Writing the current value into the delta makes Patch set the property back
                    // to what it already was.
                    deltaEntity.TrySetPropertyValue(propertyName, originalValue);
                }
            }
        }

        // Patch applies every changed property, including the ones reset above, to the tracked
        // entity.
        deltaEntity.Patch(entity);
    }
}

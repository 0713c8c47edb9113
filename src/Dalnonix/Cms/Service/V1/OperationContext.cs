/*
 * Collects the outcome of one request: model errors, a problem (status, code and detail) and the
 * problem code used when errors alone decide the response. A context made from an outer context
 * keeps its own error list and forwards every error to its outer contexts, while the problem lives
 * on the outermost context, so a nested mapping step can tell whether it caused problems itself and
 * the request still sees everything.
 */
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1;

internal abstract class OperationContext
{
    private readonly OperationContext? _outer;
    private readonly OperationContext _root;
    private readonly ErrorCollection _errors;

    // Set on every context a problem was recorded through, and on its outer contexts.
    private bool _causedProblem;

    // Root only: the recorded problem and the code used for errors without a problem.
    private bool _hasProblem;
    private bool _invalidModel;
    private string? _problemCode;
    private string? _problemDetail;
    private int _problemStatus = StatusCodes.Status400BadRequest;

    protected OperationContext()
    {
        _root = this;
        _errors = new ErrorCollection(this);
    }

    protected OperationContext(OperationContext outerContext)
    {
        _outer = outerContext;
        _root = outerContext._root;
        _errors = new ErrorCollection(this);
    }

    /// <summary>
    /// Errors recorded through this context or a nested one. Adding to it forwards the error to the
    /// outer contexts.
    /// </summary>
    public ICollection<ErrorDetail> Errors => _errors;

    /// <summary>
    /// The errors plus the problem recorded through this context or a nested one, when it has a
    /// detail that no error carries.
    /// </summary>
    public IEnumerable<ErrorDetail> AllErrors
    {
        get
        {
            List<ErrorDetail> all = [.. _errors];
            if (_causedProblem && _root._hasProblem && _root._problemDetail is not null
                && !all.Any(e => e.Detail == _root._problemDetail))
            {
                all.Add(new ErrorDetail { Detail = _root._problemDetail, Code = _root._problemCode });
            }
            return all;
        }
    }

    public int ErrorCount => _errors.Count;

    /// <summary>
    /// True when errors were recorded through this context or a nested one, or the request has a
    /// problem.
    /// </summary>
    public bool HasProblems => _errors.Count > 0 || _causedProblem || _root._hasProblem || _root._invalidModel;

    /// <summary>
    /// True only for errors and problems recorded through this context or a nested one.
    /// </summary>
    public bool CausedProblems => _errors.Count > 0 || _causedProblem;

    public string? ProblemCode
    {
        get => _root._problemCode;
        set => _root._problemCode = value;
    }

    public void AddModelError(string detail, string? field)
    {
        _errors.Add(new ErrorDetail { Detail = detail, Field = field });
    }

    public void AddError(string detail, string? field = null, string? resource = null, string? errorType = null)
    {
        _errors.Add(new ErrorDetail { Detail = detail, Field = field, Resource = resource, Code = errorType });
    }

    public void AddError(ErrorDetail error)
    {
        _errors.Add(error);
    }

    public void AddErrors(IEnumerable<ErrorDetail> errors)
    {
        foreach (var error in errors)
        {
            _errors.Add(error);
        }
    }

    /// <summary>
    /// Records the problem of the request, replacing any earlier one.
    /// </summary>
    public void Problem(string? code = null, string? detail = null, int status = StatusCodes.Status400BadRequest)
    {
        _root._hasProblem = true;
        _root._problemCode = code;
        _root._problemDetail = detail;
        _root._problemStatus = status;
        MarkCausedProblem();
    }

    /// <summary>
    /// Records the problem only when none is recorded yet.
    /// </summary>
    public void ProblemIfNone(string? code, string? detail = null, int status = StatusCodes.Status400BadRequest)
    {
        if (!_root._hasProblem)
        {
            Problem(code, detail, status);
        }
    }

    public void NotFound(string detail)
    {
        Problem("NotFound", detail, StatusCodes.Status404NotFound);
    }

    /// <summary>
    /// Marks the model invalid, which answers 400 even when no error was recorded.
    /// </summary>
    public void InvalidModel()
    {
        _root._invalidModel = true;
        MarkCausedProblem();
    }

    /// <summary>
    /// Drops the errors of this context (also from its outer contexts) and the recorded problem.
    /// </summary>
    public void ClearErrors()
    {
        foreach (var error in _errors.ToList())
        {
            for (var context = this; context is not null; context = context._outer)
            {
                context._errors.RemoveOwn(error);
            }
        }
        _root._hasProblem = false;
        _root._invalidModel = false;
        _root._problemCode = null;
        _root._problemDetail = null;
        _root._problemStatus = StatusCodes.Status400BadRequest;
        for (var context = this; context is not null; context = context._outer)
        {
            context._causedProblem = false;
        }
    }

    /// <summary>
    /// Takes over the errors and the problem of an independent context.
    /// </summary>
    public void ApplyOutcomes(OperationContext other)
    {
        AddErrors(other._errors);
        if (other._root._hasProblem)
        {
            Problem(other._root._problemCode, other._root._problemDetail, other._root._problemStatus);
        }
        if (other._root._invalidModel)
        {
            InvalidModel();
        }
        ProblemCode ??= other._root._problemCode;
    }

    /// <summary>
    /// The status of the response: the recorded problem's, or 400 for errors alone.
    /// </summary>
    protected bool TryGetProblem(out int status, out string? code, out string? detail)
    {
        if (_root._hasProblem)
        {
            (status, code, detail) = (_root._problemStatus, _root._problemCode, _root._problemDetail);
            return true;
        }
        if (_root._invalidModel || _root._errors.Count > 0)
        {
            (status, code, detail) = (StatusCodes.Status400BadRequest, _root._problemCode ?? "InvalidModel", null);
            return true;
        }
        (status, code, detail) = (StatusCodes.Status200OK, null, null);
        return false;
    }

    /// <summary>
    /// Problem details with the recorded status, code and detail, carrying the error list.
    /// </summary>
    protected IActionResult CreateProblemResult()
    {
        TryGetProblem(out var status, out var code, out var detail);
        var problem = new ProblemDetails
        {
            Status = status,
            Title = ReasonPhrases.GetReasonPhrase(status),
            Detail = detail,
        };
        if (code is not null)
        {
            problem.ProblemCode(code);
        }
        if (_root._errors.Count > 0)
        {
            problem.ProblemErrors(_root._errors);
        }
        return new ObjectResult(problem)
        {
            StatusCode = status,
            ContentTypes = { "application/problem+json" },
        };
    }

    private void MarkCausedProblem()
    {
        for (var context = this; context is not null; context = context._outer)
        {
            context._causedProblem = true;
        }
    }

    /// <summary>
    /// The error list of one context; each added error is added to the outer context's list too.
    /// </summary>
    private sealed class ErrorCollection(OperationContext owner) : Collection<ErrorDetail>
    {
        protected override void InsertItem(int index, ErrorDetail item)
        {
            base.InsertItem(index, item);
            owner._outer?._errors.Add(item);
        }

        public void RemoveOwn(ErrorDetail item)
        {
            var index = IndexOf(item);
            if (index >= 0)
            {
                base.RemoveItem(index);
            }
        }
    }
}

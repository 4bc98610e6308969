/*
 * Stand-in for the native engine (see stub.h): the small expression language. Statements are
 * separated by ';' and the last one's value is the result; values are WeakTypes. Variables live
 * in namespaces under the global one, and calls go to bound functions.
 */
#include "stub.h"
#include <ctype.h>
#include <math.h>

typedef WeakType (*NativeFn)(const char* aName, WeakType* aArgs, uint32_t aArgCount);
typedef void (*NamedFn)(const char* aName, void* aPointer);
typedef struct Var { char* mName; WeakType mValue; struct Var* mNext; } Var;
typedef struct Ns { char* mName; uint8_t mKind; uint32_t mObjectId; Var* mVars; struct Ns *mChildren, *mNext; } Ns;
typedef struct Fn { char* mName; NativeFn mFn; struct Fn* mNext; } Fn;
typedef struct Node { char mOp; uint32_t mPos; WeakType mValue; char* mName; struct Node** mKids; uint32_t mCount; } Node;

static Ns* gRoot;
static Ns** gStates;
static uint32_t gStateCount;
static Fn* gFns;
static NativeFn gUnknown;
static bool gStrict, gAutoCreate = true;
static char** gArena;
static uint32_t gArenaCount;
static const char *gSource, *gAt, *gErrorAt;
static char gParseError[128];

/* Strings made while evaluating live until the next evaluation starts. */
static char* Keep(char* aText)
{
    gArena = realloc(gArena, (gArenaCount + 1) * sizeof(char*));
    return gArena[gArenaCount++] = aText;
}

static void NewEvaluation(void)
{
    while (gArenaCount) free(gArena[--gArenaCount]);
    ArtClearLastError();
}

static WeakType None(void) { return (WeakType){ WNone }; }
static WeakType Int(int64_t aValue, int aType) { return (WeakType){ aType, aValue, 0, NULL }; }
static WeakType Float(double aValue) { return (WeakType){ WFloat, 0, aValue, NULL }; }
static WeakType String(const char* aText) { return (WeakType){ WString, 0, 0, Keep(CopyText(aText)) }; }
static double Number(WeakType aValue) { return aValue.mType == WFloat ? aValue.mFloat : (double)aValue.mInteger; }
static bool Truthy(WeakType aValue) { return aValue.mType == WString ? aValue.mString[0] != 0 : Number(aValue) != 0; }
static int KindOf(WeakType aValue) { return aValue.mType == WFloat ? WInt : aValue.mType; }

static const char* ToText(WeakType aValue)
{
    char lText[64];
    if (aValue.mType == WString) return aValue.mString;
    if (aValue.mType == WBool) return aValue.mInteger ? "true" : "false";
    if (aValue.mType == WInt) snprintf(lText, sizeof lText, "%lld", (long long)aValue.mInteger);
    else snprintf(lText, sizeof lText, "%g", aValue.mFloat);
    return Keep(CopyText(lText));
}

static void FreeVars(Var* aVar)
{
    while (aVar) { Var* lNext = aVar->mNext; free(aVar->mName); free(aVar->mValue.mString); free(aVar); aVar = lNext; }
}

static void FreeNs(Ns* aNs)
{
    while (aNs) { Ns* lNext = aNs->mNext; FreeVars(aNs->mVars); FreeNs(aNs->mChildren); free(aNs->mName); free(aNs); aNs = lNext; }
}

static Ns* Root(void)
{
    if (!gRoot) { gRoot = Alloc(sizeof(Ns)); gRoot->mName = CopyText(""); }
    return gRoot;
}

static void SetValue(Var* aVar, const WeakType* aValue)
{
    free(aVar->mValue.mString);
    aVar->mValue = *aValue;
    if (aValue->mType == WString) aVar->mValue.mString = CopyText(aValue->mString);
}

static Var* CopyVars(Var* aVar)
{
    if (!aVar) return NULL;
    Var* lCopy = Alloc(sizeof(Var));
    lCopy->mName = CopyText(aVar->mName);
    SetValue(lCopy, &aVar->mValue);
    lCopy->mNext = CopyVars(aVar->mNext);
    return lCopy;
}

static Ns* CopyNs(Ns* aNs, bool aSiblings)
{
    if (!aNs) return NULL;
    Ns* lCopy = Alloc(sizeof(Ns));
    *lCopy = (Ns){ CopyText(aNs->mName), aNs->mKind, aNs->mObjectId, CopyVars(aNs->mVars), CopyNs(aNs->mChildren, true), aSiblings ? CopyNs(aNs->mNext, true) : NULL };
    return lCopy;
}

static Ns* Child(Ns* aNs, const char* aName, size_t aLength)
{
    for (Ns* c = aNs ? aNs->mChildren : NULL; c; c = c->mNext)
        if (strlen(c->mName) == aLength && !strncmp(c->mName, aName, aLength)) return c;
    return NULL;
}

/* The namespace named by the first aLength bytes of a dotted path; an empty path is the global one. */
static Ns* FindNs(const char* aPath, size_t aLength)
{
    Ns* lNs = Root();
    for (const char *p = aPath, *lEnd = aPath + aLength; lNs && p < lEnd;)
    {
        const char* lDot = memchr(p, '.', lEnd - p);
        if (!lDot) lDot = lEnd;
        lNs = Child(lNs, p, lDot - p);
        p = lDot + 1;
    }
    return lNs;
}

/* Splits "a.b.var" into namespace a.b and the leaf name var. */
static Ns* Parent(const char* aName, const char** aLeaf)
{
    const char* lDot = strrchr(aName, '.');
    *aLeaf = lDot ? lDot + 1 : aName;
    return FindNs(aName, lDot ? (size_t)(lDot - aName) : 0);
}

static Var** VarSlot(Ns* aNs, const char* aLeaf)
{
    Var** lSlot = &aNs->mVars;
    while (*lSlot && strcmp((*lSlot)->mName, aLeaf)) lSlot = &(*lSlot)->mNext;
    return lSlot;
}

static Var* FindVar(const char* aName)
{
    const char* lLeaf;
    Ns* lNs = Parent(aName, &lLeaf);
    return lNs ? *VarSlot(lNs, lLeaf) : NULL;
}

static Var* SetVar(const char* aName, const WeakType* aValue)
{
    const char* lLeaf;
    Ns* lNs = Parent(aName, &lLeaf);
    if (!lNs) FAIL(NULL, "no namespace for %s", aName);
    Var** lSlot = VarSlot(lNs, lLeaf);
    if (!*lSlot && !gAutoCreate) FAIL(NULL, "no variable %s", aName);
    if (!*lSlot) { *lSlot = Alloc(sizeof(Var)); (*lSlot)->mName = CopyText(lLeaf); }
    SetValue(*lSlot, aValue);
    return *lSlot;
}

static Fn** FnSlot(const char* aName)
{
    Fn** lSlot = &gFns;
    while (*lSlot && strcmp((*lSlot)->mName, aName)) lSlot = &(*lSlot)->mNext;
    return lSlot;
}

/* Parser: one function a precedence level, from ';' down to a primary. */
static void FreeNodeTree(Node* aNode)
{
    if (!aNode) return;
    for (uint32_t i = 0; i < aNode->mCount; i++) FreeNodeTree(aNode->mKids[i]);
    free(aNode->mKids);
    free(aNode->mName);
    free(aNode->mValue.mString);
    free(aNode);
}

static Node* ParseError(const char* aMessage)
{
    if (!gErrorAt) { gErrorAt = gAt; snprintf(gParseError, sizeof gParseError, "%s", aMessage); }
    return NULL;
}

static Node* NewNode(char aOp, const char* aAt)
{
    Node* lNode = Alloc(sizeof(Node));
    lNode->mOp = aOp;
    lNode->mPos = aAt - gSource;
    return lNode;
}

/* Adds aKid to aNode; a missing kid fails the whole node. */
static Node* AddKid(Node* aNode, Node* aKid)
{
    if (!aNode || !aKid) { FreeNodeTree(aNode); FreeNodeTree(aKid); return NULL; }
    aNode->mKids = realloc(aNode->mKids, (aNode->mCount + 1) * sizeof(Node*));
    aNode->mKids[aNode->mCount++] = aKid;
    return aNode;
}

static void Skip(void) { while (isspace((unsigned char)*gAt)) gAt++; }

static bool Accept(const char* aOp)
{
    size_t lLength = strlen(aOp);
    Skip();
    if (strncmp(gAt, aOp, lLength) || (lLength == 1 && strchr("=<>!", *aOp) && gAt[1] == '=')) return false;
    gAt += lLength;
    return true;
}

static size_t NameLength(const char* aAt)
{
    size_t n = 0;
    if (isalpha((unsigned char)*aAt) || *aAt == '_') while (isalnum((unsigned char)aAt[n]) || aAt[n] == '_' || aAt[n] == '.') n++;
    return n;
}

static Node* ParseAssign(void);
static Node* ParseUnary(void);
static const char* gOps[] = { "||", "&&", "==", "!=", "<=", ">=", "<", ">", "+", "-", "*", "/", "%" };
static const int gLevels[] = { 0, 1, 2, 2, 3, 3, 3, 3, 4, 4, 5, 5, 5 };
static const char gCodes[] = "|&ENLG<>+-*/%";

static Node* ParseBinary(int aLevel)
{
    Node* lLeft = aLevel == 6 ? ParseUnary() : ParseBinary(aLevel + 1);
    for (int i = 0; lLeft && i < 13; i++)
    {
        const char* lAt = (Skip(), gAt);
        if (gLevels[i] != aLevel || !Accept(gOps[i])) continue;
        lLeft = AddKid(AddKid(NewNode(gCodes[i], lAt), lLeft), ParseBinary(aLevel + 1));
        i = -1;
    }
    return lLeft;
}

static Node* ParsePrimary(void)
{
    Skip();
    const char* lAt = gAt;
    size_t lName = NameLength(gAt);
    char* lEnd;
    if (Accept("("))
    {
        Node* lNode = ParseAssign();
        return lNode && !Accept(")") ? (FreeNodeTree(lNode), ParseError("')' expected")) : lNode;
    }
    if (*gAt == '"')
    {
        const char* lClose = strchr(gAt + 1, '"');
        if (!lClose) return ParseError("unterminated string");
        Node* lNode = NewNode('v', lAt);
        lNode->mValue = (WeakType){ WString, 0, 0, strndup(gAt + 1, lClose - gAt - 1) };
        gAt = lClose + 1;
        return lNode;
    }
    if (isdigit((unsigned char)*gAt) || (*gAt == '.' && isdigit((unsigned char)gAt[1])))
    {
        Node* lNode = NewNode('v', lAt);
        long long lInteger = strtoll(gAt, &lEnd, 10);
        if (*lEnd == '.' || *lEnd == 'e' || *lEnd == 'E') lNode->mValue = Float(strtod(gAt, &lEnd));
        else lNode->mValue = Int(lInteger, WInt);
        gAt = lEnd;
        return lNode;
    }
    if (!lName) return ParseError(*gAt ? "unexpected character" : "unexpected end");
    gAt += lName;
    if ((lName == 4 && !strncmp(lAt, "true", 4)) || (lName == 5 && !strncmp(lAt, "false", 5)))
    {
        Node* lNode = NewNode('v', lAt);
        lNode->mValue = Int(lName == 4, WBool);
        return lNode;
    }
    Node* lNode = NewNode(Accept("(") ? 'c' : 'n', lAt);
    lNode->mName = strndup(lAt, lName);
    if (lNode->mOp == 'c' && !Accept(")"))
    {
        do lNode = AddKid(lNode, ParseAssign()); while (lNode && Accept(","));
        if (lNode && !Accept(")")) { FreeNodeTree(lNode); return ParseError("')' expected"); }
    }
    return lNode;
}

static Node* ParseUnary(void)
{
    const char* lAt = (Skip(), gAt);
    if (Accept("!")) return AddKid(NewNode('!', lAt), ParseUnary());
    if (Accept("-")) return AddKid(NewNode('u', lAt), ParseUnary());
    return ParsePrimary();
}

static Node* ParseAssign(void)
{
    const char* lAt = (Skip(), gAt);
    size_t lName = NameLength(gAt);
    gAt += lName;
    if (lName && Accept("="))
    {
        Node* lNode = NewNode('=', lAt);
        lNode->mName = strndup(lAt, lName);
        return AddKid(lNode, ParseAssign());
    }
    gAt = lAt;
    return ParseBinary(0);
}

static Node* Parse(const char* aExpression)
{
    gSource = gAt = aExpression ? aExpression : "";
    gErrorAt = NULL;
    Node* lNode = NewNode(';', gAt);
    do lNode = AddKid(lNode, ParseAssign()); while (lNode && Accept(";") && (Skip(), *gAt));
    if (lNode && (Skip(), *gAt)) { FreeNodeTree(lNode); return ParseError("';' expected"); }
    return lNode;
}

static const Node* FindAssignment(const Node* aNode)
{
    if (aNode->mOp == '=') return aNode;
    for (uint32_t i = 0; i < aNode->mCount; i++) if (FindAssignment(aNode->mKids[i])) return FindAssignment(aNode->mKids[i]);
    return NULL;
}

/* Evaluation */
static bool Eval(const Node* aNode, WeakType* aOut);

static bool Call(const Node* aNode, WeakType* aOut)
{
    WeakType lArgs[16];
    Fn* lFn = *FnSlot(aNode->mName);
    if (aNode->mCount > 16) FAIL(false, "too many arguments to %s", aNode->mName);
    if (!lFn && !gUnknown) FAIL(false, "unknown function %s", aNode->mName);
    for (uint32_t i = 0; i < aNode->mCount; i++) if (!Eval(aNode->mKids[i], &lArgs[i])) return false;
    *aOut = (lFn ? lFn->mFn : gUnknown)(aNode->mName, lArgs, aNode->mCount);
    if (aOut->mType == WString) aOut->mString = Keep(CopyText(aOut->mString ? aOut->mString : ""));
    if (aOut->mType == WNone && !ArtHasLastError()) SetError("function %s gave no value", aNode->mName);
    return aOut->mType != WNone;
}

static bool Compare(char aOp, double aDifference, WeakType* aOut)
{
    bool lResult = aOp == 'E' ? aDifference == 0 : aOp == 'N' ? aDifference != 0 : aOp == '<' ? aDifference < 0 :
                   aOp == 'L' ? aDifference <= 0 : aOp == '>' ? aDifference > 0 : aDifference >= 0;
    *aOut = Int(lResult, WBool);
    return true;
}

static bool Binary(char aOp, WeakType a, WeakType b, WeakType* aOut)
{
    if (gStrict && KindOf(a) != KindOf(b)) FAIL(false, "operator %c takes operands of one kind", aOp);
    if (aOp == '+' && (a.mType == WString || b.mType == WString))
    {
        const char *lA = ToText(a), *lB = ToText(b);
        char* lText = Keep(Alloc(strlen(lA) + strlen(lB) + 1));
        *aOut = (WeakType){ WString, 0, 0, strcat(strcpy(lText, lA), lB) };
        return true;
    }
    if (strchr("ENLG<>", aOp) && a.mType == WString && b.mType == WString) return Compare(aOp, strcmp(a.mString, b.mString), aOut);
    if (a.mType == WString || b.mType == WString) FAIL(false, "operator %c does not take a string", aOp);
    if (strchr("ENLG<>", aOp)) return Compare(aOp, Number(a) - Number(b), aOut);
    if ((aOp == '/' || aOp == '%') && Number(b) == 0) FAIL(false, "division by zero");
    if (a.mType == WFloat || b.mType == WFloat)
    {
        double x = Number(a), y = Number(b);
        *aOut = Float(aOp == '+' ? x + y : aOp == '-' ? x - y : aOp == '*' ? x * y : aOp == '/' ? x / y : fmod(x, y));
        return true;
    }
    int64_t x = a.mInteger, y = b.mInteger;
    *aOut = Int(aOp == '+' ? x + y : aOp == '-' ? x - y : aOp == '*' ? x * y : aOp == '/' ? x / y : x % y, WInt);
    return true;
}

static bool Eval(const Node* aNode, WeakType* aOut)
{
    WeakType a, b;
    switch (aNode->mOp)
    {
    case 'v': *aOut = aNode->mValue; return true;
    case 'c': return Call(aNode, aOut);
    case ';':
        for (uint32_t i = 0; i < aNode->mCount; i++) if (!Eval(aNode->mKids[i], aOut)) return false;
        return true;
    case 'n':
    {
        Var* lVar = FindVar(aNode->mName);
        if (!lVar) FAIL(false, "no variable %s", aNode->mName);
        *aOut = lVar->mValue;
        return true;
    }
    case '=': return Eval(aNode->mKids[0], aOut) && SetVar(aNode->mName, aOut);
    case '!': if (!Eval(aNode->mKids[0], &a)) return false; *aOut = Int(!Truthy(a), WBool); return true;
    case 'u':
        if (!Eval(aNode->mKids[0], &a)) return false;
        if (a.mType == WString) FAIL(false, "cannot negate a string");
        *aOut = a.mType == WFloat ? Float(-a.mFloat) : Int(-a.mInteger, WInt);
        return true;
    case '&': case '|':
        if (!Eval(aNode->mKids[0], &a)) return false;
        if (Truthy(a) == (aNode->mOp == '|')) { *aOut = Int(Truthy(a), WBool); return true; }
        if (!Eval(aNode->mKids[1], &b)) return false;
        if (gStrict && KindOf(a) != KindOf(b)) FAIL(false, "operator %c takes operands of one kind", aNode->mOp);
        *aOut = Int(Truthy(b), WBool);
        return true;
    }
    return Eval(aNode->mKids[0], &a) && Eval(aNode->mKids[1], &b) && Binary(aNode->mOp, a, b, aOut);
}

static WeakType Run(const Node* aNode, bool aConst)
{
    WeakType lResult;
    if (!aNode) FAIL(None(), "no expression");
    if (aConst && FindAssignment(aNode)) FAIL(None(), "assignment in a constant expression");
    return Eval(aNode, &lResult) ? lResult : None();
}

static void Locate(uint32_t aPos, uint32_t* aLine, uint32_t* aCharIdx)
{
    const char* lLineStart = gSource;
    *aLine = 1;
    for (const char* p = gSource; p < gSource + aPos; p++) if (*p == '\n') { (*aLine)++; lLineStart = p + 1; }
    *aCharIdx = gSource + aPos - lLineStart;
}

Node* ArtExpressoParse(const char* aExpression)
{
    uint32_t lLine, lCharIdx;
    Node* lNode = Parse(aExpression);
    if (!lNode) { Locate(gErrorAt - gSource, &lLine, &lCharIdx); FAIL(NULL, "%s at line %u, char %u", gParseError, lLine, lCharIdx); }
    return lNode;
}

void* ArtExpressoFreeNode(Node* aNode) { FreeNodeTree(aNode); return NULL; }
WeakType ArtExpressoExecuteParsed(const Node* aNode) { NewEvaluation(); return Run(aNode, false); }
WeakType ArtExpressoExecuteParsedConst(const Node* aNode) { NewEvaluation(); return Run(aNode, true); }

static WeakType Execute(const char* aExpression, bool aConst)
{
    NewEvaluation();
    Node* lNode = ArtExpressoParse(aExpression);
    WeakType lResult = lNode ? Run(lNode, aConst) : None();
    FreeNodeTree(lNode);
    return lResult;
}

WeakType ArtExpressoExecute(const char* aExpression) { return Execute(aExpression, false); }
WeakType ArtExpressoExecuteConst(const char* aExpression) { return Execute(aExpression, true); }

/* Error number 0 ok, 1 syntax, 2 assignment in a constant expression; the line goes to aContextBuffer. */
static bool Validate(const char* aExpression, char* aMessageBuffer, int aMessageBufferSize, char* aContextBuffer, int aContextBufferSize, uint32_t* aErrorNumber, uint32_t* aLineNumber, uint32_t* aCharIdx, bool aConst)
{
    Node* lNode = Parse(aExpression);
    const Node* lAssignment = lNode && aConst ? FindAssignment(lNode) : NULL;
    uint32_t lPos = lNode ? (lAssignment ? lAssignment->mPos : 0) : (uint32_t)(gErrorAt - gSource);
    *aErrorNumber = !lNode ? 1 : lAssignment ? 2 : 0;
    *aLineNumber = *aCharIdx = 0;
    if (*aErrorNumber) Locate(lPos, aLineNumber, aCharIdx);
    const char* lLine = gSource + lPos - *aCharIdx;
    if (aMessageBuffer && aMessageBufferSize > 0) snprintf(aMessageBuffer, aMessageBufferSize, "%s", !lNode ? gParseError : lAssignment ? "assignment in a constant expression" : "");
    if (aContextBuffer && aContextBufferSize > 0) snprintf(aContextBuffer, aContextBufferSize, "%.*s", *aErrorNumber ? (int)strcspn(lLine, "\n") : 0, lLine);
    FreeNodeTree(lNode);
    return *aErrorNumber == 0;
}

bool ArtExpressoValidate(const char* aExpression, char* aMessageBuffer, int aMessageBufferSize, char* aContextBuffer, int aContextBufferSize, uint32_t* aErrorNumber, uint32_t* aLineNumber, uint32_t* aCharIdx, uint8_t aFlags)
{
    return Validate(aExpression, aMessageBuffer, aMessageBufferSize, aContextBuffer, aContextBufferSize, aErrorNumber, aLineNumber, aCharIdx, false);
}

bool ArtExpressoValidateConst(const char* aExpression, char* aMessageBuffer, int aMessageBufferSize, char* aContextBuffer, int aContextBufferSize, uint32_t* aErrorNumber, uint32_t* aLineNumber, uint32_t* aCharIdx, uint8_t aFlags)
{
    return Validate(aExpression, aMessageBuffer, aMessageBufferSize, aContextBuffer, aContextBufferSize, aErrorNumber, aLineNumber, aCharIdx, true);
}

/* Names that are neither variables nor bound functions, each once. */
static void Culprits(const Node* aNode, char*** aList, uint32_t* aCount)
{
    bool lCulprit = (aNode->mOp == 'n' && !FindVar(aNode->mName)) || (aNode->mOp == 'c' && !*FnSlot(aNode->mName));
    for (uint32_t i = 0; lCulprit && i < *aCount; i++) if (!strcmp((*aList)[i], aNode->mName)) lCulprit = false;
    if (lCulprit) { *aList = realloc(*aList, (*aCount + 2) * sizeof(char*)); (*aList)[(*aCount)++] = CopyText(aNode->mName); (*aList)[*aCount] = NULL; }
    for (uint32_t i = 0; i < aNode->mCount; i++) Culprits(aNode->mKids[i], aList, aCount);
}

char** ArtExpressoFindCulprits(const char* aExpression, uint32_t* aItemCount)
{
    char** lList = NULL;
    Node* lNode = ArtExpressoParse(aExpression);
    *aItemCount = 0;
    if (lNode) { lList = Alloc(sizeof(char*)); Culprits(lNode, &lList, aItemCount); }
    FreeNodeTree(lNode);
    return lList;
}

void ArtExpressoFreeCulprits(char** aArray)
{
    for (char** p = aArray; p && *p; p++) free(*p);
    free(aArray);
}

void ArtExpressoSetStrictTyping(int aState) { gStrict = aState; }
void ArtExpressoSetAutoCreate(int aState) { gAutoCreate = aState; }

/* Functions */
bool ArtExpressoBind(NativeFn aDelegate, const char* aName)
{
    Fn** lSlot = FnSlot(aName);
    if (!*lSlot) { *lSlot = Alloc(sizeof(Fn)); (*lSlot)->mName = CopyText(aName); }
    (*lSlot)->mFn = aDelegate;
    return true;
}

bool ArtExpressoUnbind(const char* aName)
{
    Fn** lSlot = FnSlot(aName);
    Fn* lFn = *lSlot;
    if (!lFn) FAIL(false, "%s is not bound", aName);
    *lSlot = lFn->mNext;
    free(lFn->mName);
    free(lFn);
    return true;
}

bool ArtExpressoBindUnknownFunctionHandler(NativeFn aDelegate) { gUnknown = aDelegate; return true; }
bool ArtExpressoUnbindUnknownFunctionHandler(void) { gUnknown = NULL; return true; }

/* The bound families: len, upper, lower; abs, min, max, sqrt; str, int, float. */
static WeakType Builtin(const char* aName, WeakType* aArgs, uint32_t aArgCount)
{
    bool lTwo = !strcmp(aName, "min") || !strcmp(aName, "max");
    if (aArgCount != 1u + lTwo) FAIL(None(), "%s takes %d argument(s)", aName, 1 + lTwo);
    WeakType a = aArgs[0];
    if (!strcmp(aName, "str")) return String(ToText(a));
    if (!strcmp(aName, "int")) return Int(a.mType == WString ? strtoll(a.mString, NULL, 10) : (int64_t)Number(a), WInt);
    if (!strcmp(aName, "float")) return Float(a.mType == WString ? strtod(a.mString, NULL) : Number(a));
    if (strchr("lu", *aName) != NULL && a.mType == WString)
    {
        if (*aName == 'l' && aName[1] == 'e') return Int(strlen(a.mString), WInt);
        char* lText = Keep(CopyText(a.mString));
        for (char* p = lText; *p; p++) *p = *aName == 'u' ? toupper((unsigned char)*p) : tolower((unsigned char)*p);
        return (WeakType){ WString, 0, 0, lText };
    }
    if (a.mType == WString || (lTwo && aArgs[1].mType == WString)) FAIL(None(), "%s takes numbers", aName);
    if (!strcmp(aName, "sqrt")) return Float(sqrt(Number(a)));
    if (!strcmp(aName, "abs")) return a.mType == WFloat ? Float(fabs(a.mFloat)) : Int(llabs(a.mInteger), WInt);
    bool lFirst = (Number(a) < Number(aArgs[1])) == (*aName == 'm' && aName[1] == 'i');
    return lFirst ? a : aArgs[1];
}

static bool BindAll(const char* aNames)
{
    char lName[8];
    for (const char* p = aNames; sscanf(p, "%7s", lName) == 1; p += strlen(lName) + 1) ArtExpressoBind(Builtin, lName);
    return true;
}

bool ArtExpressoBindStringFunctions(void) { return BindAll("len upper lower"); }
bool ArtExpressoBindMathFunctions(void) { return BindAll("abs min max sqrt"); }
bool ArtExpressoBindStandardFunctions(void) { return BindAll("str int float"); }

/* Variables */
bool ArtExpressoVarExists(const char* aVarName) { return FindVar(aVarName) != NULL; }

WeakType ArtExpressoGetVar(const char* aVarName)
{
    Var* lVar = FindVar(aVarName);
    if (!lVar) FAIL(None(), "no variable %s", aVarName);
    return lVar->mValue;
}

WeakType ArtExpressoSetVar(const char* aVarName, const WeakType* aValue) { Var* lVar = SetVar(aVarName, aValue); return lVar ? lVar->mValue : None(); }

WeakType ArtExpressoSetHashedVar(const char* aNamespaceName, uint32_t aVarNameHash, const WeakType* aValue)
{
    Ns* lNs = aNamespaceName ? FindNs(aNamespaceName, strlen(aNamespaceName)) : Root();
    if (!lNs) FAIL(None(), "no namespace %s", aNamespaceName);
    for (Var* v = lNs->mVars; v; v = v->mNext)
        if (ArtCalculateTextId(v->mName) == aVarNameHash) { SetValue(v, aValue); return v->mValue; }
    FAIL(None(), "no variable with hash %u", aVarNameHash);
}

bool ArtExpressoReleaseVar(const char* aVarName)
{
    const char* lLeaf;
    Ns* lNs = Parent(aVarName, &lLeaf);
    Var** lSlot = lNs ? VarSlot(lNs, lLeaf) : NULL;
    Var* lVar = lSlot ? *lSlot : NULL;
    if (!lVar) FAIL(false, "no variable %s", aVarName);
    *lSlot = lVar->mNext;
    lVar->mNext = NULL;
    FreeVars(lVar);
    return true;
}

/* Namespaces: a dotted name nests in an existing namespace. */
static Ns* AddNs(const char* aName, Ns* aFrom, uint8_t aKind, uint32_t aObjectId)
{
    const char* lLeaf;
    Ns* lParent = Parent(aName, &lLeaf);
    if (!lParent || Child(lParent, lLeaf, strlen(lLeaf))) FAIL(NULL, "namespace %s exists or has no parent", aName);
    Ns* lNs = aFrom ? CopyNs(aFrom, false) : Alloc(sizeof(Ns));
    free(lNs->mName);
    lNs->mName = CopyText(lLeaf);
    lNs->mKind = aKind;
    lNs->mObjectId = aObjectId;
    lNs->mNext = lParent->mChildren;
    return lParent->mChildren = lNs;
}

static bool RemoveNs(const char* aName, uint8_t aKind)
{
    const char* lLeaf;
    Ns* lParent = Parent(aName, &lLeaf);
    for (Ns** p = lParent ? &lParent->mChildren : NULL; p && *p; p = &(*p)->mNext)
        if (!strcmp((*p)->mName, lLeaf) && (*p)->mKind == aKind) { Ns* lNs = *p; *p = lNs->mNext; lNs->mNext = NULL; FreeNs(lNs); return true; }
    FAIL(false, "no namespace %s", aName);
}

bool ArtExpressoCreateNamespace(const char* aNamespace) { return AddNs(aNamespace, NULL, 0, 0) != NULL; }
bool ArtExpressoReleaseNamespace(const char* aNamespace) { return RemoveNs(aNamespace, 0); }

bool ArtExpressoCloneNamespace(const char* aSourceNamespace, const char* aNewNamespace)
{
    Ns* lSource = FindNs(aSourceNamespace, strlen(aSourceNamespace));
    if (!lSource) FAIL(false, "no namespace %s", aSourceNamespace);
    return AddNs(aNewNamespace, lSource, 0, 0) != NULL;
}

/* Object namespaces are named by the decimal id: kind 1 for prototypes, 2 for instances. */
static bool ObjectNs(uint32_t aId, uint8_t aKind, bool aCreate)
{
    char lName[16];
    Object* lObject = FindObject(RepoOrFail(), aId);
    snprintf(lName, sizeof lName, "%u", aId);
    if (aCreate && (!lObject || lObject->mKind != aKind - 1)) FAIL(false, "no %s %u", aKind == 1 ? "prototype" : "instance", aId);
    return aCreate ? AddNs(lName, NULL, aKind, aId) != NULL : RemoveNs(lName, aKind);
}

bool ArtExpressoCreatePrototypeNamespace(uint32_t aPrototypeId) { return ObjectNs(aPrototypeId, 1, true); }
bool ArtExpressoCreateInstanceNamespace(uint32_t aInstanceId) { return ObjectNs(aInstanceId, 2, true); }
bool ArtExpressoReleasePrototypeNamespace(uint32_t aPrototypeId) { return ObjectNs(aPrototypeId, 1, false); }
bool ArtExpressoReleaseInstanceNamespace(uint32_t aInstanceId) { return ObjectNs(aInstanceId, 2, false); }

Ns* ArtExpressoGetNamespace(const char* aNamespaceName)
{
    Ns* lNs = FindNs(aNamespaceName, strlen(aNamespaceName));
    if (!lNs) FAIL(NULL, "no namespace %s", aNamespaceName);
    return lNs;
}

Ns* ArtExpressoGetGlobalNamespace(void) { return Root(); }
bool ArtExpressoClearGlobalNamespace(void) { FreeVars(Root()->mVars); gRoot->mVars = NULL; return true; }

void ArtExpressoPushScriptState(void)
{
    gStates = realloc(gStates, (gStateCount + 1) * sizeof(Ns*));
    gStates[gStateCount++] = CopyNs(Root(), false);
}

void ArtExpressoPopScriptState(void)
{
    if (!gStateCount) FAIL(, "no script state pushed");
    FreeNs(gRoot);
    gRoot = gStates[--gStateCount];
}

static void EachNs(Ns* aNs, NamedFn aFunction, bool aDeep)
{
    for (Ns* c = aNs->mChildren; c; c = c->mNext) { aFunction(c->mName, c); if (aDeep) EachNs(c, aFunction, true); }
}

void ArtForEachNamespace(NamedFn aFunction) { EachNs(Root(), aFunction, true); }
void ArtForEachNamespaceInNamespace(Ns* aNamespace, NamedFn aFunction) { EachNs(aNamespace, aFunction, false); }
void ArtForEachVariableInNamespace(Ns* aNamespace, void (*aFunction)(const char*, WeakType)) { for (Var* v = aNamespace->mVars; v; v = v->mNext) aFunction(v->mName, v->mValue); }

static void EachObjectNs(NamedFn aFunction, uint16_t aRegionId, uint8_t aKind)
{
    Repo* lRepo = RepoOrFail();
    for (Ns* c = Root()->mChildren; lRepo && c; c = c->mNext)
    {
        Object* lObject = FindObject(lRepo, c->mObjectId);
        if (c->mKind == aKind && lObject && lObject->mRegion == aRegionId) aFunction(c->mName, c);
    }
}

void ArtForEachPrototypeNamespace(NamedFn aFunction, uint16_t aRegionId) { EachObjectNs(aFunction, aRegionId, 1); }
void ArtForEachInstanceNamespace(NamedFn aFunction, uint16_t aRegionId) { EachObjectNs(aFunction, aRegionId, 2); }

/* Called by ArtShutdown: every variable, namespace, saved state and bound function goes. */
void ArtShutdownExpresso(void)
{
    while (gStateCount) FreeNs(gStates[--gStateCount]);
    FreeNs(gRoot);
    gRoot = NULL;
    while (gFns) ArtExpressoUnbind(gFns->mName);
    gUnknown = NULL;
    gStrict = false;
    gAutoCreate = true;
    NewEvaluation();
}
